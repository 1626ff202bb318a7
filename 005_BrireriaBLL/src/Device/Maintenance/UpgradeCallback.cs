using Brireria.Bll.Model.Upgrade;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Device.Maintenance;

/// <summary>
/// 升级状态回调
/// </summary>
public delegate void UpgradeCallback(UpgradeState upgradeState, BaseUpgradeResult baseUpgradeResult = null);
