/*
 * A view model for an input-source settings page. It holds one InputSourceBase that does the
 * device loading and applying, and it mirrors that object's ApplyBtnEnable into IsApplyLoading.
 * When the tree selection moves to a device, it replaces the InputSourceBase, loads the source
 * mode and tells the parent whether to show its Apply button. The two resolution buttons fill
 * ConfigInputSourceModels with either the outer or the inner sources, preselect the first one and
 * open a modal ResolutionSetView bound to this object. If the dialog set IsNeedReload, they then
 * read the settings back from the device. Each dialog opening gets a session id, so the open,
 * close and read-back log lines can be matched.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Protocol;
using System.Collections.ObjectModel;
using ICommand = System.Windows.Input.ICommand;
using System.ComponentModel;
using Brireria.Base.Log;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;


namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

public class InputSourceControlVM : AbsSettingControlViewModel
{
    private bool _isInner;
    /// <summary>
    /// Static counter shared by every instance and bumped with Interlocked, so session ids never
    /// repeat; the first opening in the process gives "ResolutionSetDialog#1".
    /// </summary>
    private static int _resolutionSetDialogSeq = 0;

    /// <summary>
    /// Set at the start of each resolution-button click and read by the log methods and OnReadBack;
    /// it keeps its last value after the dialog closes.
    /// </summary>
    public string ResolutionSetDialogSessionId { get; private set; }

    private bool _isApplyLoading;

    /// <summary>
    /// True while the current InputSourceInfo has ApplyBtnEnable false; it is recomputed whenever
    /// that object is replaced or reports a change to that property.
    /// </summary>
    public bool IsApplyLoading
    {
        get => _isApplyLoading;
        set => SetProperty(ref _isApplyLoading, value, true);
    }

    public bool IsInner
    {
        get => _isInner;
        set
        {
            // Unlike the SetProperty-based properties, this raises the change notification on
            // every set, even when the value is unchanged.
            _isInner = value;
            RaisePropertyChanged(nameof(IsInner));
        }
    }

    private InputSourceBase _inputSourceInfo = new InputSourceBase();

    public InputSourceBase InputSourceInfo
    {
        get => _inputSourceInfo;
        set
        {
            // For the same instance it returns early, so the handler is not unhooked and hooked
            // again.
            if (ReferenceEquals(_inputSourceInfo, value)) return;

            // 先解绑旧对象
            if (_inputSourceInfo is not null)
                _inputSourceInfo.PropertyChanged -= OnInputSourceInfoPropertyChanged;

            // The handler is attached only when SetProperty reports a change and the new value is
            // not null, so assigning null leaves nothing subscribed.
            if (SetProperty(ref _inputSourceInfo, value, true) && _inputSourceInfo is not null)
                _inputSourceInfo.PropertyChanged += OnInputSourceInfoPropertyChanged;

            // 无论绑定是否成功，都刷新 IsApplyLoading
            IsApplyLoading = _inputSourceInfo is not null && !_inputSourceInfo.ApplyBtnEnable;
        }
    }

    public InputSourceControlVM()
    {
        // The object from the field initializer never went through the setter, so its handler and
        // the loading flag are wired up here directly.
        InputSourceInfo.PropertyChanged += OnInputSourceInfoPropertyChanged;
        IsApplyLoading = !InputSourceInfo.ApplyBtnEnable;
        // RefreshText renames the inner source whenever the UI language changes.
        RegisterLanguageChangedHandler(RefreshText);
    }

    private void OnInputSourceInfoPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ApplyBtnEnable matters here; every other property notification from the model is
        // ignored.
        if (e.PropertyName == nameof(InputSourceBase.ApplyBtnEnable))
            IsApplyLoading = InputSourceInfo is not null && !InputSourceInfo.ApplyBtnEnable;
    }

    private ICommand _enterCommand;
    public ICommand EnterCommand =>
        _enterCommand ??= new DelegateCommand<object>(JumpPageCommand, _ => true);

    public Action<EnterEnum> NavigateAction { get; set; }

    private void LogResolutionSetDialogOpen(string reason)
    {
        var sessionId = ResolutionSetDialogSessionId;
        var selectedIndexes = InputSourceInfo.ConfigInputSourceModels?
            .Where(x => x.IsSelected)
            .Select(x => x.Index)
            .ToList();
        var selectedIndexText = selectedIndexes == null || selectedIndexes.Count == 0
            ? "<none>"
            : string.Join(",", selectedIndexes);

        NLogHelper.LogInfo(
            $"[ResolutionSetDialog][Open] session={sessionId}, reason={reason}, isInner={IsInner}, configCount={InputSourceInfo.ConfigInputSourceModels?.Count ?? 0}, selectedIndex={selectedIndexText}, currentSelectSourceIndex={InputSourceInfo.SelectSourceModel?.Index}");
    }

    private void LogResolutionSetDialogClose(string reason)
    {
        var sessionId = ResolutionSetDialogSessionId;
        // Built the same way as the open log, but this line also records IsNeedReload to show
        // whether the dialog asked for a read-back.
        var selectedIndexes = InputSourceInfo.ConfigInputSourceModels?
            .Where(x => x.IsSelected)
            .Select(x => x.Index)
            .ToList();
        var selectedIndexText = selectedIndexes == null || selectedIndexes.Count == 0
            ? "<none>"
            : string.Join(",", selectedIndexes);

        NLogHelper.LogInfo(
            $"[ResolutionSetDialog][Close] session={sessionId}, reason={reason}, isInner={IsInner}, IsNeedReload={InputSourceInfo.IsNeedReload}, configSelectedIndex={selectedIndexText}, currentSelectSourceIndex={InputSourceInfo.SelectSourceModel?.Index}");
    }

    /// <summary>
    /// 获取输入源
    /// </summary>
    private void GetInputSourceInfo()
    {
        // Before loading, this marks that a source config exists and disables the controls. It
        // also replaces any earlier completion callback, such as the one from OnReadBack, with one
        // that does nothing.
        InputSourceInfo.HaveSourceConfig = true;
        InputSourceInfo.ControlEnable = false;
        InputSourceInfo.ErrorUCViewMode.OnCompleteAction = (result) => {};
        InputSourceInfo.ErrorUCViewMode.SetWorking();
        InputSourceInfo.GetInputSourceMode(true);

        // 不支持信号上屏时显示Apply按钮
        if (!InputSourceInfo.IsSupportHdmi)
        {
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo()
            {
                IsShowApplyBtn = true,
            });
        }
        // 信号上屏不支持显示会话框级Apply按钮
        else
        {
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo()
            {
                IsShowApplyBtn = false,
            });
        }

    }

    /// <summary>
    /// Passes through the selected source of whatever InputSourceInfo is current, so it changes
    /// when that object is replaced.
    /// </summary>
    public InputSourceModel CurrentInputSourceModel => InputSourceInfo.SelectSourceModel;

    /// <summary>
    /// Completes only when the TaskCompletionSource is set. The result is true when no check is
    /// needed or the device policy has conditions; otherwise it is false and the time view is shown
    /// with confirmAction.
    /// </summary>
    public async Task<bool> JudgingAutoModel(Action confirmAction)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        // A Version equal to its default value skips the policy query and returns true at once.
        if (InputSourceInfo.Version == default(InputSourceVersion))
        {
            tcs.SetResult(true);
        }
        else
        {
            VideoSourceService.Instance.GetVideoPolicy(result =>
            {
                if (result != null && result.IsSuccess == true)
                {
                    // If Data is null, the lifted comparison null > 0 is false, so a missing
                    // policy takes this else path like an empty condition list.
                    if (result.Data?.conditions.Count > 0)
                    {
                        tcs.SetResult(true);
                        return;
                    }
                    else
                    {
                        tcs.SetResult(false);
                        InputSourceInfo.ShowTimeView(confirmAction);
                        return;
                    }
                }
                else
                {
                    // A null or failed result is handled the same as no conditions: it returns
                    // false and shows the time view.
                    tcs.SetResult(false);
                    InputSourceInfo.ShowTimeView(confirmAction);
                    return;
                }
            });
        }
        return await tcs.Task;
    }

    /// <summary>
    /// 页面跳转
    /// </summary>
    /// <param name="obj"></param>
    private void JumpPageCommand(object obj)
    {
        // The command parameter is ignored; this always navigates to the InputSource page.
        NavigateAction?.Invoke(EnterEnum.InputSource);
    }

    #region loaded/unload
    public override void OnLoaded()
    {
        base.OnLoaded();
    }

    public override void OnUnLoad()
    {
        base.OnUnLoad();
    }

    #endregion

    #region 多语言
    private void RefreshText(object sender, Config.LanguageType e)
    {
        // Only the first inside source gets the localized name; if there is none, nothing changes.
        var innerModel = InputSourceInfo.InputSourceModels.FirstOrDefault(x => x.IsInside);
        if (innerModel != null)
        {
            innerModel.SourceName = ResourceDictionaryManager.GetResource("Control_InputSourceInside");
        }
    }

    #endregion

    #region 刷新

    public override void OnTreeItemModelChanged(TreeItemModel model)
    {
        base.OnTreeItemModelChanged(model);
        if (model is TreeDeviceItemModel deviceModel)
        {
            // A device node gets a fresh InputSourceBase through the setter, which moves the
            // handler and recomputes IsApplyLoading. TreeDeviceModel is set before
            // GetInputSourceInfo runs the load.
            InputSourceInfo = new InputSourceBase();
            InputSourceInfo.TreeDeviceModel = deviceModel;
            GetInputSourceInfo();
        }
        else
        {
            // Any other node keeps the current object but clears its device.
            InputSourceInfo.TreeDeviceModel = null;
        }
    }

    #endregion

    public override string GetTitle()
    {
        return ResourceDictionaryManager.GetResource("Control_VideoSource");
    }

    /// <summary>
    /// Not async: the returned task is completed by the ErrorUCViewMode completion callback with
    /// its result. TrySetResult keeps a second callback from throwing. The callback is attached
    /// before SetWorking and the load start so it is in place when they run.
    /// </summary>
    public override Task<bool> OnReadBack()
    {
        NLogHelper.LogInfo($"[ResolutionSetDialog][OnReadBack] session={ResolutionSetDialogSessionId}, isInner={IsInner}, begin, currentSelectSourceIndex={InputSourceInfo.SelectSourceModel?.Index}");
        var tcs = new TaskCompletionSource<bool>();

        InputSourceInfo.ErrorUCViewMode.OnCompleteAction = (result) =>
        {
            NLogHelper.LogInfo($"[ResolutionSetDialog][OnReadBack] session={ResolutionSetDialogSessionId}, complete result={result}, currentSelectSourceIndex={InputSourceInfo.SelectSourceModel?.Index}");
            tcs.TrySetResult(result);
        };
        InputSourceInfo.ErrorUCViewMode.SetWorking();
        InputSourceInfo.GetInputSourceMode(false);
        return tcs.Task;
    }

    /// <summary>
    /// Runs the model's ApplyCommand and returns false every time; nothing here waits on the
    /// command.
    /// </summary>
    public override async Task<bool> OnApply()
    {
        InputSourceInfo.ApplyCommand.Execute(null);
        return false;
    }

    #region 配置EDID

    public void OnEdidConfigButtonClick()
    {
        // A new session id is taken first so that every log line for this opening carries it.
        ResolutionSetDialogSessionId = $"ResolutionSetDialog#{Interlocked.Increment(ref _resolutionSetDialogSeq)}";
        var win = new ResolutionSetView()
        {
            Owner = System.Windows.Application.Current.MainWindow,
            ResizeMode = System.Windows.ResizeMode.CanResize,
            Width = System.Windows.Application.Current.MainWindow?.ActualWidth ?? 600,
            Height = System.Windows.Application.Current.MainWindow?.ActualHeight ?? 500,
        };
        // Resets the dialog state: Apply is enabled and IsNeedReload is cleared, so only the
        // dialog itself can request a read-back.
        InputSourceInfo.ApplyBtnEnable = true;
        InputSourceInfo.IsNeedReload = false;
        IsInner = false;
        // Only the outer (non-inside) sources go into a new collection for the dialog;
        // InputSourceModels itself is not changed.
        var list = InputSourceInfo.InputSourceModels.Where(r => !r.IsInside).ToList();
        InputSourceInfo.ConfigInputSourceModels = new ObservableCollection<InputSourceModel>(list);

        // Preselects the first source; an empty list opens the dialog with nothing selected.
        var first = InputSourceInfo.ConfigInputSourceModels.FirstOrDefault();
        if (first != null)
        {
            first.IsSelected = true;
            InputSourceInfo.SelectSource(first);
        }
        LogResolutionSetDialogOpen("OnEdidConfigButtonClick:beforeShowDialog");
        // The dialog binds to this view model, so it reaches InputSourceInfo and IsInner through
        // it.
        win.DataContext = this;
        NLogHelper.LogInfo($"[ResolutionSetDialog][Open] session={ResolutionSetDialogSessionId} -> ShowDialog (isInner=false)");
        // ShowDialog blocks until the window closes, so the reload check below sees what the
        // dialog set.
        win.ShowDialog();
        LogResolutionSetDialogClose("OnEdidConfigButtonClick:afterShowDialog");
        if (InputSourceInfo.IsNeedReload)
        {
            NLogHelper.LogInfo($"[ResolutionSetDialog] session={ResolutionSetDialogSessionId} -> OnReadBack begin (IsNeedReload=true)");
            // The returned task is not awaited, so the read-back finishes after this method has
            // returned.
            OnReadBack();
        }
    }

    /// <summary>
    /// Follows the same flow as the EDID button, but lists only inside sources with IsInner set to
    /// true, and it logs the close in both branches along with the IsNeedReload value.
    /// </summary>
    public void OnInnerSouceConfigButtonClick()
    {
        ResolutionSetDialogSessionId = $"ResolutionSetDialog#{Interlocked.Increment(ref _resolutionSetDialogSeq)}";
        var win = new ResolutionSetView()
        {
            Owner = System.Windows.Application.Current.MainWindow,
            ResizeMode = System.Windows.ResizeMode.CanResize,
            Width = System.Windows.Application.Current.MainWindow?.ActualWidth ?? 600,
            Height = System.Windows.Application.Current.MainWindow?.ActualHeight ?? 500,
        };
        InputSourceInfo.ApplyBtnEnable = true;
        InputSourceInfo.IsNeedReload = false;
        IsInner = true;
        var list = InputSourceInfo.InputSourceModels.Where(r => r.IsInside).ToList();
        InputSourceInfo.ConfigInputSourceModels = new ObservableCollection<InputSourceModel>(list);

        var first = InputSourceInfo.ConfigInputSourceModels.FirstOrDefault();
        if (first != null)
        {
            first.IsSelected = true;
            InputSourceInfo.SelectSource(first);
        }
        win.DataContext = this;
        LogResolutionSetDialogOpen("OnInnerSouceConfigButtonClick:beforeShowDialog");
        NLogHelper.LogInfo($"[ResolutionSetDialog][Open] session={ResolutionSetDialogSessionId} -> ShowDialog (isInner=true)");
        win.ShowDialog();
        if (InputSourceInfo.IsNeedReload)
        {
            LogResolutionSetDialogClose("OnInnerSouceConfigButtonClick:afterShowDialog (IsNeedReload=true)");
            NLogHelper.LogInfo($"[ResolutionSetDialog] session={ResolutionSetDialogSessionId} -> OnReadBack begin (IsNeedReload=true)");
            OnReadBack();
        }
        else
        {
            LogResolutionSetDialogClose("OnInnerSouceConfigButtonClick:afterShowDialog (IsNeedReload=false)");
        }
    }

    public void OnPlayWindowConfigButtonClick()
    {
        // Opens the play-window settings dialog bound to this view model after enabling Apply;
        // this path has no session id and no read-back afterward.
        var win = new PlayWindowConfigSettingWindow()
        {
            Owner = System.Windows.Application.Current.MainWindow,
            Width = System.Windows.Application.Current.MainWindow?.ActualWidth ?? 600,
            Height = System.Windows.Application.Current.MainWindow?.ActualHeight ?? 500,
        };
        InputSourceInfo.ApplyBtnEnable = true;
        win.DataContext = this;
        win.ShowDialog();
    }

    #endregion
}
