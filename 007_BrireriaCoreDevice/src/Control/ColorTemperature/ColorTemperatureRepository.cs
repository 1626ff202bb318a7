/*
 * Reads and writes a device's color temperature through the gateway, building every URL from
 * ColorTemperaturePath, so the subclass only swaps the version segment. Callback methods pass the
 * gateway's ResultData through and tolerate a null onResult. The task overload returns the device
 * with the reply code, for batch use.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.ColorTemperature;

/// <summary>
/// 色温，经网关 v1 接口读写：GET 范围，GET/POST 当前色温
/// </summary>
public class ColorTemperatureRepository(DeviceModel deviceModel) : BaseRepository(deviceModel), IColorTemperatureRepository
{
    protected virtual string ColorTemperaturePath => "/terminal/core/v1/color-temperature";

    public void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult)
    {
        // The range lives under the same base path plus "/range", so it follows the version
        // override too.
        GatewayProtocol.Instance.GetAsync<ColorTemperatureDataRange>(result => onResult?.Invoke(result), DeviceModel, ColorTemperaturePath + "/range");
    }

    public void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult)
    {
        GatewayProtocol.Instance.GetAsync<ColorTemperatureData>(result => onResult?.Invoke(result), DeviceModel, ColorTemperaturePath);
    }

    public void SetColorTemperature(ColorTemperatureData obj, Action<ResultData<ColorTemperatureData>>? onResult)
    {
        GatewayProtocol.Instance.PostAsync<ColorTemperatureData>(result => onResult?.Invoke(result), DeviceModel, ColorTemperaturePath, null, obj);
    }

    /// <summary>
    /// Posts with object as the reply type because only the code is kept; ConfigureAwait(false)
    /// lets the tuple be built off the caller's context.
    /// </summary>
    public async Task<(DeviceModel Device, int Result)> SetColorTemperature(ColorTemperatureData obj) =>
        (DeviceModel, (await GatewayProtocol.Instance.PostTask<object>(DeviceModel, ColorTemperaturePath, null, obj).ConfigureAwait(false)).Code);
}

/// <summary>
/// 支持 CSC 色温参数的终端：同样的读写走 v2 接口
/// </summary>
public class ColorTemperatureNewRepository(DeviceModel deviceModel) : ColorTemperatureRepository(deviceModel)
{
    protected override string ColorTemperaturePath => "/terminal/core/v2/color-temperature";
}
