/*
 * Abstract root for device models; its protected constructor means only subclasses create
 * instances.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备基础类型
/// 设备公用的属性在这里定义
/// </summary>
public abstract class BaseDeviceModel
{
    #region 构造函数

    protected BaseDeviceModel()
    {

    }
    #endregion
}
