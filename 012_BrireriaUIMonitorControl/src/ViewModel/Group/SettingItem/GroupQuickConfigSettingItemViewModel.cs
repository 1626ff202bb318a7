/*
 * Backs the group quick-configuration card. The device list it receives is narrowed to batch
 * targets, and a More click hands that list to a dialog action supplied from outside. No dialog
 * opens until SetShowBatchQuickConfigDialogAction has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;

namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem;

/// <summary>
/// 群控-快速配置设置项
/// </summary>
public class GroupQuickConfigSettingItemViewModel : AbsGroupSettingItemViewModel
{
    private Action<IReadOnlyList<DeviceModel>>? _showBatchQuickConfigDialogAction;
    private List<DeviceModel>? _deviceModels;

    public GroupQuickConfigSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        Title = ResourceDictionaryManager.GetResource("Control_QuickConfig");
        CurrentStatusDesc = string.Empty;
        RegisterLanguageChangedHandler(OnLanguageChanged);
    }

    /// <summary>
    /// 设置批量快速配置弹窗展示动作
    /// </summary>
    /// <param name="action">展示批量快速配置弹窗动作</param>
    public void SetShowBatchQuickConfigDialogAction(Action<IReadOnlyList<DeviceModel>> action)
    {
        _showBatchQuickConfigDialogAction = action;
    }

    private void OnLanguageChanged(object? sender, Config.LanguageType e)
    {
        Title = ResourceDictionaryManager.GetResource("Control_QuickConfig");
    }

    protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
    {
        // Keeps, in a new list, only the devices for which
        // BatchQuickConfigHelper.IsDeviceBatchTarget returns true. A null input leaves the field
        // null.
        _deviceModels = deviceModelList?.Where(BatchQuickConfigHelper.IsDeviceBatchTarget).ToList();
    }

    protected override void OnMoreClickAction(object obj)
    {
        // If the filtered list is null or empty, or no action has been set, the click does
        // nothing.
        if (_deviceModels == null || _deviceModels.Count == 0)
        {
            return;
        }

        _showBatchQuickConfigDialogAction?.Invoke(_deviceModels);
    }

    /// <summary>
    /// Reports GroupScreenState as the details page type, the same value the screen-state card
    /// returns.
    /// </summary>
    protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return GroupMonitorHomeSettingDetailsViewType.GroupScreenState;
    }

}
