/*
 * Wraps the device's display-control endpoints as asynchronous calls through the shared
 * GatewayProtocol instance. Each call passes the repository's DeviceModel and a fixed endpoint
 * path. Reading the control mode goes through GetAsync, while setting the mode, starting a
 * solid-colour, gradient or grid test pattern, and closing a test go through PostAsync with the
 * model object as data. Reading and setting the control mode share one path and differ only in the
 * call used. Results come back through a GatewayProtocolCallBack and are handed unchanged to the
 * caller's onResult.
 */
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.DisplayControl
{

    public class DisplayControlRepository : BaseRepository, IDisplayControlRepository
    {
        /// <summary>
        /// The DeviceModel goes to BaseRepository, which exposes it as DeviceModel for every
        /// request below.
        /// </summary>
        public DisplayControlRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public void GetDisplayControlMode(Action<ResultData<Model.DisplayControlModel.ControlMode>> onResult)
        {
            // The callback only forwards the result; because of the null-conditional invoke, a
            // null onResult drops the result without error.
            GatewayProtocol.Instance.GetAsync(new GatewayProtocolCallBack<Model.DisplayControlModel.ControlMode>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/power/display/control");
        }


        /// <summary>
        /// Posts the ControlMode object as the named data argument; the response type is object?,
        /// so the caller only learns success or failure.
        /// </summary>
        public void SetDisplayControlMode(Model.DisplayControlModel.ControlMode mode, Action<ResultData<object?>> onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<object?>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/power/display/control", data: mode);
        }

        /// <summary>
        /// Starting any of the three test patterns follows the same pattern: post the settings
        /// object to the matching test path and forward the result.
        /// </summary>
        public void SetSolidColorTest(Model.DisplayControlModel.SolidColorTest mode, Action<ResultData<object?>> onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<object?>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/display/test/color", data: mode);
        }

        public void SetGradientTest(Model.DisplayControlModel.GradientTest mode, Action<ResultData<object?>> onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<object?>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/display/test/gradient", data: mode);    
        }

        public void SetGridTest(Model.DisplayControlModel.GridTest mode, Action<ResultData<object?>> onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<object?>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/display/test/grid", data: mode);
        }

        /// <summary>
        /// Unlike the other posts, this one passes no data argument; only the path tells the device
        /// to end the test pattern.
        /// </summary>
        public void CloseTest(Action<ResultData<object?>> onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<object?>(result =>
            {
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/screen/display/test/close");
        }
    }
}
