using Brireria.Core.Device.Control.NetWork.model;

namespace Brireria.Core.Device.Model.FourG
{
    /// <summary>
    /// 4G 模块信息（与网络配置中的模块信息同一结构）
    /// </summary>
    public class MobileNetworkModuleInfo : ModuleInfo
    {
    }

    /// <summary>
    /// 4G 网络配置（与网络配置中的移动网络配置同一结构）
    /// </summary>
    public class MobileNetworkConfigInfo : MobileNetworkConfiguration
    {
    }
}
