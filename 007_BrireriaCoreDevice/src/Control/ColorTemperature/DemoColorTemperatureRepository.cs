/*
 * Serves fixed colour temperature answers for a virtual device without any gateway traffic. The
 * range depends on the device's CSC colour temperature flag. Get and set results are delivered
 * through ToUiThread, and the Task overload reports code 0 at once.
 */
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.ColorTemperature;

public class DemoColorTemperatureRepository(DeviceModel deviceModel) : BaseRepository(deviceModel), IColorTemperatureRepository
{
    /// <summary>
    /// 获取色温区间范围
    /// </summary>
    /// <param name="onResult">获取结果回调</param>
    public void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult)
    {
        // With the CSC colour temperature flag on, the range is 2000 to 10000; otherwise it is 0
        // to 2. This callback is invoked directly, not through ToUiThread.
        if (DeviceModel.SFConfig?.ConfigInfo.CscParameters != null && DeviceModel.SFConfig?.ConfigInfo.CscParameters.ColorTemperature == true)
        {
            onResult?.Invoke(ResultData<ColorTemperatureDataRange>.Success(new ColorTemperatureDataRange
            {
                MaxValue = 10000,
                MinValue = 2000
            }));
            return;
        }

        onResult?.Invoke(ResultData<ColorTemperatureDataRange>.Success(new ColorTemperatureDataRange
                                                                            {
                                                                                MaxValue = 2,
                                                                                MinValue = 0
                                                                            }));
    }

    /// <summary>
    /// 获取色温
    /// </summary>
    /// <param name="onResult"></param>
    public void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult)
    {
        // Always reports 6500, whatever SetColorTemperature last received.
        ToUiThread(onResult, ResultData<ColorTemperatureData>.Success(new ColorTemperatureData
        {
            Value = 6500
        }));
    }

    /// <summary>
    /// 设置色温
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="onResult"></param>
    public void SetColorTemperature(ColorTemperatureData obj, Action<ResultData<ColorTemperatureData>>? onResult)
    {
        // Echoes the passed object back as a success; nothing is stored, so a later get still
        // returns 6500.
        ToUiThread(onResult, ResultData<ColorTemperatureData>.Success(obj));
    }

    /// <summary>
    /// Completes immediately with code 0 without calling the callback overload or touching the
    /// device.
    /// </summary>
    public Task<(DeviceModel Device, int Result)> SetColorTemperature(ColorTemperatureData obj) =>
        Task.FromResult((DeviceModel, 0));
}
