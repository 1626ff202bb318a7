/*
 * Binds one device to a fixed map of nine configuration handlers, keyed by section name, and
 * forwards imports to QuickConfigService.ImportAllFromWorkspaceAsync with that device, a workspace
 * and the map. The handlers are built once in the constructor, so ImportAllAsync and any later
 * RetryFailedAsync on the same session share the same handler instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Handlers;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Batch
{
    /// <summary>
    /// 单台设备复用同一工作区执行多子项配置导入（与单机入口共用 ImportAllFromWorkspaceAsync）
    /// </summary>
    public sealed class QuickConfigDeviceImportSession
    {
        private readonly DeviceModel _device;
        /// <summary>
        /// Keys are the section names that selected JSON keys refer to. Each handler is built for
        /// this session's device.
        /// </summary>
        private readonly Dictionary<string, IConfigHandler> _handlers = new();

        public QuickConfigDeviceImportSession(DeviceModel device)
        {
            // A null device throws before any handler is constructed.
            _device = device ?? throw new ArgumentNullException(nameof(device));
            RegisterHandlers();
        }

        public DeviceModel Device => _device;

        private void RegisterHandlers()
        {
            // Clearing first means the map holds exactly the entries registered below.
            _handlers.Clear();
            _handlers["videoSource"] = new VideoSourceHandler(_device);
            _handlers["screenState"] = new ScreenStateHandler(_device);
            _handlers["timeSync"] = new TimeSyncHandler(_device);
            _handlers["playConfig"] = new PlayConfigHandler(_device);
            _handlers["network"] = new NetworkHandler(_device);
            _handlers["cloudServer"] = new CloudServerHandler(_device);
            _handlers["peripheral"] = new PeripheralHandler(_device);
            _handlers["powerManagement"] = new PowerManagementHandler(_device);
            _handlers["screenTopology"] = new ScreenTopologyHandler(_device);
        }

        /// <summary>
        /// Imports every selected section with no sub-key filter and no per-item callback. The key
        /// list is copied with ToList before it is handed to the service.
        /// </summary>
        public Task<List<ImportResult>> ImportAllAsync(
            QuickConfigImportWorkspace workspace,
            IReadOnlyList<string> selectedJsonKeys,
            IProgress<ConfigProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            return QuickConfigService.Instance.ImportAllFromWorkspaceAsync(
                _device,
                workspace,
                selectedJsonKeys.ToList(),
                _handlers,
                progress,
                selectedSubKeys: null,
                itemCompletedCallback: null,
                cancellationToken);
        }

        /// <summary>
        /// Retries reuse the same workspace and handlers. The failed keys become the item list, and
        /// no item callback is passed.
        /// </summary>
        public Task<List<ImportResult>> RetryFailedAsync(
            QuickConfigImportWorkspace workspace,
            IReadOnlyList<string> failedJsonKeys,
            Dictionary<string, List<string>>? selectedSubKeys,
            IProgress<ConfigProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // selectedSubKeys may be null, and it is passed through unchanged, as ImportAllAsync
            // passes null.
            return QuickConfigService.Instance.ImportAllFromWorkspaceAsync(
                _device,
                workspace,
                failedJsonKeys.ToList(),
                _handlers,
                progress,
                selectedSubKeys,
                itemCompletedCallback: null,
                cancellationToken);
        }
    }
}
