using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;

namespace Brireria.Tests.Base;

[Collection("Cloud")]
public class TrackingTests
{
    [Fact]
    public async Task TrackingPointManager_QueuesAndUploadsTheBuiltEvent()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", $"http://127.0.0.1:{port}");

        TrackingPointManager.Instance.TryTrackConnectList(ConnectListOperationType.DeviceStatusReport,
            () => TrackingPointBuilder.BuildConnectListProperties("[{\"sn\":\"SN-ONLINE-1\"}]", "[]"));

        var contextTask = listener.GetContextAsync();
        Assert.Same(contextTask, await Task.WhenAny(contextTask, Task.Delay(TimeSpan.FromSeconds(15))));
        var context = await contextTask;
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        context.Response.StatusCode = 200;
        context.Response.Close();

        Assert.Equal("/sa", context.Request.Url!.AbsolutePath);
        Assert.StartsWith("gzip=1&data_list=", body);
        var gzip = Convert.FromBase64String(Uri.UnescapeDataString(body.Substring("gzip=1&data_list=".Length)));
        using var reader = new StreamReader(new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress), Encoding.UTF8);
        var json = reader.ReadToEnd();
        Assert.StartsWith("[{", json);
        Assert.Contains("pjlpc_connect_list", json);
        Assert.Contains("SN-ONLINE-1", json);
        Assert.Contains("设备状态上报", json);
    }
}
