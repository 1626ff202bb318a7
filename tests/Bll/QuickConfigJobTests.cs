/*
 * Tests quick config backup and restore of a terminal's settings through the brightness item.
 * ExportAtBrightness30 sets brightness to 30, exports every registered item to a backup file, then
 * sets 90, so a later import that succeeds visibly brings 30 back. The tests import that backup to
 * one terminal, through the batch executor with a given number of slots, from a backup with a
 * missing item file, and with every item, time sync included. The batch executor reports progress
 * per device through a callback, and the tests keep the last report for each serial number in a
 * locked dictionary. The brightness service must be given the device, and the handlers must be
 * registered, before any export or import.
 */
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Batch;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Protocol;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Bll;

/// <summary>
/// Quick config (Device/QuickConfig): export a terminal's settings, import them to one terminal
/// and, through the batch executor, to several.
/// </summary>
[Collection("Terminal")]
public class QuickConfigJobTests
{
    /// <summary>
    /// Fails the test at once if the terminal rejects the setting.
    /// </summary>
    private static async Task SetBrightness(int ratio)
    {
        var set = await Call<BrightValue>(cb => BrightnessService.Instance.SetScreenBrightness(new BrightValue(ratio), cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
    }

    private static async Task<float> ReadBrightness() =>
        (await Call<BrightValue>(cb => BrightnessService.Instance.GetScreenBrightness(cb))).Data.Ratio;

    /// <summary>
    /// The batch tests ask for a device that declares backup-and-restore support.
    /// </summary>
    private static async Task<(DeviceModel Device, string Backup)> ExportAtBrightness30(bool backupCapable = false)
    {
        var device = await LoggedInDevice();
        if (backupCapable)
        {
            device.SFConfig = new SupportedFunctionConfig("1");
            device.SFConfig.ConfigInfo.ConfigParam = new() { IsSupportBackAndRecover = true };
        }
        BrightnessService.Instance.SetDeviceModel(new TreeDeviceItemModel(device));
        await SetBrightness(30);
        // Handlers are registered for this device before the export that uses them.
        QuickConfigService.Instance.EnsureHandlersRegistered(device);
        var reported = new List<ConfigProgressInfo>();
        // SyncProgress fills the list on this thread, so it already holds the reports when it is
        // checked.
        var backup = await QuickConfigService.Instance.ExportAllAsync(device, new SyncProgress<ConfigProgressInfo>(reported.Add));
        Assert.True(File.Exists(backup));
        Assert.NotEmpty(reported);
        // Brightness changes to 90 after the export, so only a restored backup can bring back 30.
        await SetBrightness(90);
        return (device, backup);
    }

    [Fact]
    public async Task ExportThenImportToOneTerminal_RestoresTheExportedBrightness()
    {
        using var terminal = new TerminalServer().Start();
        var (device, backup) = await ExportAtBrightness30();

        // Only the brightness item is imported, so one result is expected.
        var results = await QuickConfigService.Instance.ImportAllAsync(device, backup, ["screenState"]);

        Assert.True(results.Single().IsSuccess, results.Single().ErrorMessage);
        Assert.Equal(30f, await ReadBrightness());
    }

    [Fact]
    public async Task BatchImport_ATerminalCancelledWhileWaitingForASlot_EndsCancelled()
    {
        using var terminal = new TerminalServer().Start();
        var (device, backup) = await ExportAtBrightness30(backupCapable: true);
        using var workspace = await QuickConfigImportWorkspace.OpenAsync(backup);
        // The token cancels itself after 200 ms.
        using var cancel = new CancellationTokenSource(200);
        var final = new Dictionary<string, BatchQuickConfigDeviceProgress>();

        // No free slot: the terminal waits until its token is cancelled.
        await new BatchQuickConfigImportExecutor().RunAsync(workspace, [device], ["screenState"], new SemaphoreSlim(0),
            p => { lock (final) final[p.Device.Sn] = p; }, _ => cancel.Token);

        Assert.Equal(BatchQuickConfigDeviceTaskState.Cancelled, final[device.Sn].State);
    }

    [Fact]
    public async Task BatchImport_EndsInSuccessForTheTerminal_AndPreChecksOutAnOfflineOne()
    {
        using var terminal = new TerminalServer().Start();
        var (device, backup) = await ExportAtBrightness30(backupCapable: true);
        // This device was never logged in and is marked offline.
        var offline = new DeviceModel { Sn = "OFFLINE0000000002", Status = DeviceStatus.Offline };
        using var workspace = await QuickConfigImportWorkspace.OpenAsync(backup);
        var final = new Dictionary<string, BatchQuickConfigDeviceProgress>();

        await new BatchQuickConfigImportExecutor().RunAsync(workspace, [device, offline], ["screenState"], new SemaphoreSlim(5),
            p => { lock (final) final[p.Device.Sn] = p; }, _ => CancellationToken.None);

        Assert.Equal(BatchQuickConfigDeviceTaskState.Success, final[device.Sn].State);
        Assert.True(final[device.Sn].ImportResults!.Single().IsSuccess);
        // One item was imported, so the progress stops at 1.
        Assert.Equal(1, final[device.Sn].ProgressCurrent);
        // The offline device fails the pre-check and is never imported.
        Assert.Equal(BatchQuickConfigDeviceTaskState.PreCheckFailed, final[offline.Sn].State);
        Assert.Equal(30f, await ReadBrightness());
    }

    [Fact]
    public async Task ImportToOneTerminal_AFailedItemCarriesItsKey_SoThePageReportsTheFailure()
    {
        using var terminal = new TerminalServer().Start();
        var (device, backup) = await ExportAtBrightness30();
        // A backup that lost the item's file.
        string fileName;
        // The workspace is opened only to read which archive entry holds the item, and it is
        // closed before the archive is changed.
        using (var workspace = await QuickConfigImportWorkspace.OpenAsync(backup))
            fileName = workspace.Metadata.FileMappings["screenState"];
        using (var zip = System.IO.Compression.ZipFile.Open(backup, System.IO.Compression.ZipArchiveMode.Update))
            zip.GetEntry(fileName)!.Delete();

        // QuickConfigViewModel finds failures by JsonKey (BuildFailureDetailViewModels).
        var failed = (await QuickConfigService.Instance.ImportAllAsync(device, backup, ["screenState"])).Single();

        Assert.False(failed.IsSuccess);
        // The failed result still names its item, so the failure can be matched to that item.
        Assert.Equal("screenState", failed.JsonKey);
    }

    [Fact]
    public async Task BatchFileStep_ListsTheItemsWithNoTerminalToFilterBy()
    {
        using var terminal = new TerminalServer().Start();
        var (device, backup) = await ExportAtBrightness30(backupCapable: true);

        // BatchQuickConfigViewModel's file step: handlers from a reference terminal, items for none.
        QuickConfigService.Instance.EnsureHandlersRegistered(device);
        // No terminal is passed and the capability filter is off, so the items come from the file
        // alone.
        var items = await QuickConfigService.Instance.PrepareImportItemsAsync(backup, null, null, CancellationToken.None, applyDeviceCapabilityFilter: false);

        Assert.Contains(items, i => i.JsonKey == "screenState");
    }

    [Fact]
    public async Task ImportOfEveryItem_TimeSyncIncluded_SucceedsOnATerminalReportingItsVersion()
    {
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        // What the login reads (GatewayAuthRespository): the firmware version and the capability set.
        device.Version = GatewayProtocol.Instance.Get<FirmwareVersionInfo>(device, "/terminal/core/v1/version").Data;
        device.SFConfig = GatewayProtocol.Instance.Get<SupportedFunctionConfig>(device, "/terminal/core/v1/support/function/config").Data;
        device.ProductName = device.Version.ProductName;
        QuickConfigService.Instance.EnsureHandlersRegistered(device);
        var backup = await QuickConfigService.Instance.ExportAllAsync(device);

        // Preparing the import checks the file's firmware version against the terminal's.
        var keys = (await QuickConfigService.Instance.PrepareImportItemsAsync(backup, device)).Select(i => i.JsonKey).ToList();
        // Every key that preparation allowed is imported, so there is one result per key.
        var results = await QuickConfigService.Instance.ImportAllAsync(device, backup, keys);

        Assert.Contains("timeSync", keys);
        Assert.Equal(keys.Count, results.Count);
        // A failure message names the item and each failed sub-item with its error.
        Assert.All(keys.Zip(results), r => Assert.True(r.Second.IsSuccess, $"{r.First}: {r.Second.ErrorMessage} " +
            string.Join(", ", r.Second.SubItemResults.Where(s => !s.IsSuccess).Select(s => s.SubKey + " " + s.ErrorMessage))));
    }

    /// <summary>Reports on the caller's thread, unlike Progress&lt;T&gt;.</summary>
    private sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
    {
        /// <summary>
        /// Calls the delegate at once, with no synchronization context involved.
        /// </summary>
        public void Report(T value) => report(value);
    }
}
