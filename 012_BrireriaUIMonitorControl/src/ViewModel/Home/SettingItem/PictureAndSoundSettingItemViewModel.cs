/*
 * Shows the device's screen brightness on a home card as the integer brightness value formatted
 * into the "Bright_Text" resource. OnUpdateDeviceModel re-subscribes to the
 * DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT message and asks BrightnessService for the current
 * brightness. It waits up to 30 seconds and sets IsError when no successful value arrives in time.
 * Later messages for the same serial update the text directly. currentStatusDescResourceStr and
 * ratio keep what RefreshText needs to rebuild the text after a language change.
 */
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Control.Brightness.Model;
using Brireria.UI.Common.Component;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// A null resource key means "--" is shown and RefreshText leaves CurrentStatusDesc as it is.
/// </summary>
public class PictureAndSoundSettingItemViewModel : AbsSettingItemViewModel
    { string currentStatusDescResourceStr = null;
        /// <summary>
        /// The last brightness value; it is truncated to int whenever it is formatted into the
        /// text.
        /// </summary>
        float ratio;
    public PictureAndSoundSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        CurrentStatusDesc = "--";
        currentStatusDescResourceStr = null;
        Title = ResourceDictionaryManager.GetResource("Control_PictureAndSound", (string)null);
        RegisterLanguageChangedHandler(RefreshText);
    }
    public override void OnLoaded()
    {
        base.OnLoaded();
    }
    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.ImageAndSound;
    }
    protected override async void OnUpdateDeviceModel(DeviceModel deviceModel)
    {
        if (deviceModel is null)
        {
            NLogHelper.LogInfo(LogModuleType.Brightness, $"GetBrightModel deviceModel is null");
            return;
        }

        // The handler is removed and then added again on every non-null update, and only once the
        // model is known.
        MessageCenter.Instance.Unsubscribe("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", DeviceBrightnessChanged);
        MessageCenter.Instance.Subscribe("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", DeviceBrightnessChanged);
        IsLoading = true;
        NLogHelper.LogInfo(LogModuleType.Brightness, $"GetBrightModel {deviceModel.Sn}");
        // IsError becomes true on a failed or empty result and also on a timeout.
        var result = await GetBrightModel();
        IsError = !result;
        IsLoading = false;
    }
    private async Task<bool> GetBrightModel()
    {


        // Bridges the callback-based service call so it can be awaited and raced against the
        // timeout.
        var tcs = new TaskCompletionSource<bool>();

        BrightnessService.Instance.GetScreenBrightness((result =>
        {
            if (result != null && result.IsSuccess)
            {
                BrightValue value = result.Data;
                if (value != null)
                {
                    CurrentStatusDesc = string.Format(
                        ResourceDictionaryManager.GetResource("Bright_Text", (string)null),
                        (int)value.Ratio);
                    currentStatusDescResourceStr = "Bright_Text";
                    ratio = value.Ratio;
                    // TrySetResult does not throw if the task is already completed, for example
                    // when the callback runs more than once.
                    tcs.TrySetResult(true);
                    return;
                }
            }

            CurrentStatusDesc = "--";
            currentStatusDescResourceStr = null;
            tcs.TrySetResult(false);
        }));
        // Example: if no callback arrives within 30 seconds, false is returned. A callback that
        // comes later still updates the text and ratio.
        var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
        var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);
        if (completedTask == timeoutTask)
        {
            return false;
        }

        return await tcs.Task;


    }

    private void DeviceBrightnessChanged(object data, MessageEventArgs message)
    {
        // Expects a serial-to-value pair; other payloads, and pairs for another serial, are
        // ignored.
        if (message.Data is KeyValuePair<string, int> keyValuePair)
        {
            if (keyValuePair.Key == amt?.Sn)
            {
                CurrentStatusDesc = string.Format(
                    ResourceDictionaryManager.GetResource("Bright_Text", (string)null),
                    keyValuePair.Value);
                currentStatusDescResourceStr = "Bright_Text";
                ratio = (int)keyValuePair.Value;
            }
        }
    }
    private void RefreshText(object sender, Config.LanguageType e)
    {
        // Rebuilds the text only once a value has been shown; otherwise the "--" placeholder
        // stays.
        if (currentStatusDescResourceStr != null)
        {
            CurrentStatusDesc = string.Format(
                ResourceDictionaryManager.GetResource(currentStatusDescResourceStr, (string)null),
                (int)ratio);
        }
        Title = ResourceDictionaryManager.GetResource("Control_PictureAndSound", (string)null);
    }
    public override void OnUnLoad()
    {
        MessageCenter.Instance.Unsubscribe("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", DeviceBrightnessChanged);
        base.OnUnLoad();
    }
}
