/*
 * Gives access to one device's control repositories. Each is created lazily on first read and
 * cached in a backing field through ??=. Most come from per-area factories that receive the device
 * model. The rest are chosen inline from two tests on the model cast to DeviceModel: whether it is
 * a virtual device, or a gateway terminal matched by its HTTPS entrance port.
 * RestartControlManager builds a new instance on each Run, so there the cache lasts for a single
 * call.
 */
using brireria.Core.Device.Control.Brightness;
using brireria.Core.Device.Control.ColorTemperature;
using brireria.Core.Device.Control.DisplayEcho;
using brireria.Core.Device.Control.ExternalDevice;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Control.Reboot;
using brireria.Core.Device.Control.ScreenStatus;
using brireria.Core.Device.Control.TimeManager;
using brireria.Core.Device.Control.VideoSource;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Control.DisplayControl;
using Brireria.Core.Device.Control.ExternalDevice;
using Brireria.Core.Device.Control.JTTraffic;
using Brireria.Core.Device.Control.Power;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ServerConfig;
using Brireria.Core.Device.Control.Tools;
using Brireria.Core.Device.Control.Upgrade;
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Control.Upgrade.Online;
using Brireria.Core.Device.Log;
using Brireria.Core.Device.Program;
using Brireria.Core.Device.SelfCheck;

namespace brireria.Core.Device
{
    /// <summary>
    /// 一台设备的全部控制仓库。每个仓库在第一次读取时按设备类型创建：虚拟设备得到演示仓库，
    /// 网关端口 16674 的终端得到网关仓库，其余为 null。
    /// </summary>
    public class DeviceControlRepositories
    {
        /// <summary>
        /// Kept as the base type and passed to the factories as is; the inline branches use the
        /// DeviceModel cast below.
        /// </summary>
        private readonly BaseDeviceModel _deviceModel;

        public DeviceControlRepositories(BaseDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
        }

        /// <summary>
        /// Null when the model is some other BaseDeviceModel, which makes both IsVirtual and
        /// IsGateway false.
        /// </summary>
        private DeviceModel? Terminal => _deviceModel as DeviceModel;

        /// <summary>
        /// Comparing the null-propagated type with == gives false for a null Terminal rather than
        /// throwing.
        /// </summary>
        private bool IsVirtual => Terminal?.DeviceType == DeviceType.VirtualDevice;

        /// <summary>
        /// Gateway means the HTTPS entrance port equals DeviceModel.TERMINALENTRANCEPORTHTTPS; any
        /// other port, or a non-terminal model, yields no gateway repository.
        /// </summary>
        private bool IsGateway => Terminal != null && Terminal.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS;

        private ILogRepository? _logRepository;
        /// <summary>
        /// ??= only stores non-null results, so when the factory returns null for this model, each
        /// later read runs the factory again.
        /// </summary>
        public ILogRepository? LogRepository => _logRepository ??= LogRepositoryFactory.Create(_deviceModel);

        private IUpgradeRepository? _upgradeRepository;
        public IUpgradeRepository? UpgradeRepository => _upgradeRepository ??= UpgradeRepositoryFactory.Create(_deviceModel);

        private BaseOtaUpgradeRepository? _otaUpgradeRespository;
        public BaseOtaUpgradeRepository? OtaUpgradeRespository => _otaUpgradeRespository ??= OtaUpgradeRespositoryFactory.Create(_deviceModel);

        private IDeviceProgramRepository? _deviceProgramRepository;
        public IDeviceProgramRepository? DeviceProgramRepository => _deviceProgramRepository ??= IDeviceProgramRepositoryFactory.Create(_deviceModel);

        private IServerConfigRepository? _serverConfigRepository;
        public IServerConfigRepository? ServerConfigRepository => _serverConfigRepository ??= IServerConfigRepositoryFactory.Create(_deviceModel);

        private IScreenControlRepository? _screenControlRepository;
        public IScreenControlRepository? ScreenControlRepository => _screenControlRepository ??= ScreenControlRepositoryFactory.Create(_deviceModel);

        private IPublishRepository? _publishRepository;
        public IPublishRepository? PublishRepository => _publishRepository ??= PublishRepositoryFactory.Create(_deviceModel);

        private IPlayControlRepository? _playControlRepository;
        public IPlayControlRepository? PlayControlRepository => _playControlRepository ??= PlayControlRepositoryFactory.Create(_deviceModel);

        private INetWorkRepository? _netWorkRepository;
        public INetWorkRepository? NetWorkRepository => _netWorkRepository ??= INetWorkRepositoryFactory.Create(_deviceModel);

        private IDisplayControlRepository? _displayControlRepository;
        public IDisplayControlRepository? DisplayControlRepository => _displayControlRepository ??= DisplayControlRepositoryFactory.Create(_deviceModel);

        private IColorTemperatureRepository? _colorTemperatureRepository;
        public IColorTemperatureRepository? ColorTemperatureRepository => _colorTemperatureRepository ??= ColorTemperatureRepositoryFactory.Create(_deviceModel);

        private ISelfCheckRepository? _selfCheckRepository;
        public ISelfCheckRepository? SelfCheckRepository => _selfCheckRepository ??= SelfCheckRepositoryFactory.Create(_deviceModel);

        private IRebootRepository? _rebootRepository;
        /// <summary>
        /// RebootRepositoryFactory decides the concrete type; RestartControlManager returns -1 when
        /// this is null.
        /// </summary>
        public IRebootRepository? RebootRepository => _rebootRepository ??= RebootRepositoryFactory.Create(_deviceModel);

        private IBrightnessRepository? _brightnessRepository;
        public IBrightnessRepository? BrightnessRepository => _brightnessRepository ??= BrightnessRepositoryFactory.Create(_deviceModel);

        private IPlayRepository? _playRepository;
        /// <summary>
        /// Terminal! is only reached after IsGateway is true, which requires a non-null Terminal,
        /// so the suppression holds.
        /// </summary>
        public IPlayRepository? PlayRepository => _playRepository ??= IsGateway ? new PlayRepository(Terminal!) : null;

        private IJTRepository? _jtRepository;
        /// <summary>
        /// Virtual is tested first, so a virtual device whose port also matches still gets the demo
        /// repository.
        /// </summary>
        public IJTRepository? JTRepository => _jtRepository ??= IsVirtual ? new DemoJTRepository(Terminal!) : IsGateway ? new JTRepository(Terminal!) : null;

        private IPowerRepository? _powerRepository;
        public IPowerRepository? PowerRepository => _powerRepository ??= IsVirtual ? new DemoPowerRepository(Terminal!) : IsGateway ? new PowerRepository(Terminal!) : null;

        private IExternalDeviceRepository? _externalDeviceRepository;
        public IExternalDeviceRepository? ExternalDeviceRepository => _externalDeviceRepository ??= IsVirtual ? new DemoExternalDeviceRepository(Terminal!) : IsGateway ? new ExternalDeviceRepository(Terminal!) : null;

        private IScreenStatusRepository? _screenStatusRepository;
        /// <summary>
        /// Gateway only: virtual devices get null here, unlike the JT, power and external-device
        /// repositories.
        /// </summary>
        public IScreenStatusRepository? ScreenStatusRepository => _screenStatusRepository ??= IsGateway ? new ScreenStatusRepository(Terminal!) : null;

        private ITimeMageManagerRepository? _timeMageManagerRepository;
        public ITimeMageManagerRepository? TimeMageManagerRepository => _timeMageManagerRepository ??= IsGateway ? new TimeManagerRepository(Terminal!) : null;

        private IDisplayEchoRepository? _displayEchoRepository;
        public IDisplayEchoRepository? DisplayEchoRepository => _displayEchoRepository ??= IsGateway ? new DisplayEchoRepository(Terminal!) : null;

        private IVolumeRepository? _volumeRepository;
        public IVolumeRepository? VolumeRepository => _volumeRepository ??= IsGateway ? new VolumeRepository(Terminal!) : null;

        private IToolsRepository? _toolsRepository;
        public IToolsRepository? ToolsRepository => _toolsRepository ??= IsGateway ? new ToolsRepository(Terminal!) : null;

        private IVideoSourceRepository? _videoSourceRepository;
        /// <summary>
        /// Same gateway-only pattern as the repositories above; there is no demo branch for video
        /// source.
        /// </summary>
        public IVideoSourceRepository? VideoSourceRepository => _videoSourceRepository ??= IsGateway ? new VideoSourceRepository(Terminal!) : null;
    }
}
