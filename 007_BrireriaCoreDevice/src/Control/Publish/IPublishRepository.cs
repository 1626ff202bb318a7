/*
 * Defines the request types a publish takes, the publish contract, and the factory that chooses an
 * implementation per device. A caller builds either a PublishRequest around program info or a
 * JtPublishRequest around a numeric program id and text context. It then calls Publish on whatever
 * the factory returns, and implementations tell the two requests apart by runtime type.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;

namespace brireria.Core.Device.Control.Publish
{
    public abstract class BasePublishRequest
    {
        protected BasePublishRequest()
        {
        }
        /// <summary>
        /// Defaults to true for every request unless the caller sets it.
        /// </summary>
        public bool PlayImmediately { get; set; } = true;
    }

    public class PublishRequest : BasePublishRequest
    {
        /// <summary>
        /// programInfo must not be null, because its programName is copied into ProgramName here.
        /// </summary>
        public PublishRequest(programInfoData programInfo)
        {
            ProgramName = programInfo.programName;
            ProgramInfoData = programInfo;
        }
        public string ProgramName { get; set; }
        public StorageDeviceType StorageDeviceType { get; set; }
        public SolutionType SolutionType { get; set; }
        public programInfoData ProgramInfoData { get; set; }
    }

    public class JtPublishRequest : BasePublishRequest
    {
        public JtPublishRequest(int jtProgramId, string context, bool isPartiallyPublish = false)
        {
            JtProgramId = jtProgramId;
            Context = context;
            this.isPartiallyPublish = isPartiallyPublish;
        }
        public int JtProgramId { get; set; }
        public string Context { get; set; }

        /// <summary>
        /// False means a full program publish; true marks the Context as a partial update.
        /// </summary>
        public bool isPartiallyPublish { get; set; }
    }


    /// <summary>
    /// 节目发布
    /// </summary>
    public interface IPublishRepository
    {
        void Publish(ProgressCallback progressCallback, RequestCallback requestCallback, List<FileDetailInfo> fileDetailInfos, BasePublishRequest basePublishRequest, CancellationTokenSource? cancellationTokenSource = null);
    }

    static class PublishRepositoryFactory
    {
        /// <summary>
        /// The checks run in order, so a virtual device gets the demo repository even if it
        /// supports protocol debugging. A DeviceModel that fails all three checks is logged, and
        /// any other model returns null without logging.
        /// </summary>
        public static IPublishRepository Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    return new DemoPublishRepository(deviceModel);
                }
                else if (deviceModel.GetIsSupportProtocolDebugging())
                {
                    return new JtPublishRepository(deviceModel);
                }
                else if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                {
                    return new PublishRepository(deviceModel);
                }
                else
                {
                    NLogHelper.LogDebug(LogModuleType.Publish, $"{deviceModel.Sn} 节目发布，网关端口不正确：{deviceModel.TerminalEntrancePortHttps}");
                }
            }

            return default;
        }
    }
}
