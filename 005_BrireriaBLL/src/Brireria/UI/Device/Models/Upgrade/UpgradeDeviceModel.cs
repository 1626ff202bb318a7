/*
 * Wraps one device for the upgrade list and exposes its upgrade progress for binding. Status,
 * product name, alias and versions are read through DeviceModel, so replacing DeviceModel
 * re-raises their change notifications. Upgrade state, progress, failure text and visibility
 * notify through SetProperty. The upgrade check result and the transitional-version flag are plain
 * auto-properties that raise no notification when assigned.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Upgrade;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.Device.Models.Upgrade;

/// <summary>
/// 升级列表中的一台设备：设备本身、在线升级包信息与升级进度状态
/// </summary>
public class UpgradeDeviceModel : ViewModelBase
{
    private UpgradeState _upgradeState;
    private long _progress;
    private string _upgradeFailedText = string.Empty;
    /// <summary>
    /// Starts true so a new entry is shown until a search filter sets it false.
    /// </summary>
    private bool _isVisibility = true;

    /// <param name="deviceModel">设备</param>
    /// <param name="upgradePackageInfo">在线升级包信息，本地升级时为 null</param>
    public UpgradeDeviceModel(DeviceModel deviceModel, UpgradePackageInfo? upgradePackageInfo = null)
    {
        // Assigns the field rather than the property, so constructing the model raises no change
        // notifications.
        _deviceModel = deviceModel;
        UpgradePackageInfo = upgradePackageInfo;
    }

    private DeviceModel _deviceModel;

    /// <summary>
    /// 设备；设备信息刷新时整体替换，依赖它的显示属性随之通知
    /// </summary>
    public DeviceModel DeviceModel
    {
        get => _deviceModel;
        set
        {
            // The derived properties are re-announced only when SetProperty reports a change; a
            // new property computed from DeviceModel has to be added to this list, or a bound view
            // keeps showing the old device's value.
            if (SetProperty(ref _deviceModel, value))
            {
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(ProductName));
                RaisePropertyChanged(nameof(AliasName));
                RaisePropertyChanged(nameof(TerminalMainVersion));
                RaisePropertyChanged(nameof(SystemVersion));
            }
        }
    }

    /// <summary>
    /// Get-only and set once in the constructor, so a different online package needs a new
    /// UpgradeDeviceModel.
    /// </summary>
    public UpgradePackageInfo? UpgradePackageInfo { get; }

    /// <summary>
    /// 设备状态，取自设备本身
    /// </summary>
    public DeviceStatus Status => DeviceModel.Status;

    public string ProductName => DeviceModel.ProductName;

    /// <summary>
    /// A null alias shows as an empty string, while the two version properties below stay null when
    /// the device has no Version.
    /// </summary>
    public string AliasName => DeviceModel.AliasName ?? string.Empty;

    public string? TerminalMainVersion => DeviceModel.Version?.TerminalMainVersion;

    public string? SystemVersion => DeviceModel.Version?.SystemVersion;

    public UpgradeState UpgradeState
    {
        get => _upgradeState;
        set => SetProperty(ref _upgradeState, value);
    }

    /// <summary>
    /// 升级进度（0-100）
    /// </summary>
    public long Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }

    public string UpgradeFailedText
    {
        get => _upgradeFailedText;
        set => SetProperty(ref _upgradeFailedText, value);
    }

    /// <summary>
    /// 是否在列表中显示（搜索过滤）
    /// </summary>
    public bool IsVisibility
    {
        get => _isVisibility;
        set => SetProperty(ref _isVisibility, value);
    }

    public CheckIsCanUpgradeResult CheckIsCanUpgradeResult { get; set; }

    /// <summary>
    /// 是否需要先升级到过渡版本
    /// </summary>
    public bool IsNeedUpgradeTransitionalVersion { get; set; }
}
