/*
 * Lets a second launch hand a URL to the running instance over a loopback TCP socket, with the
 * port shared through a file. The running instance calls StartServer, which binds a free port,
 * writes it to the file and accepts connections in a background loop; each connection's whole
 * text, trimmed, is raised as one URL. A new launch calls HasRunningInstanceAndSendUrl, which
 * reads the port, connects within two seconds, writes the URL as UTF-8 and closes; the close marks
 * the end of the URL.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Config;

namespace Main
{
    /// <summary>
    /// 单实例管理：运行中的实例在本机回环地址上开一个Socket服务，端口写入配置目录下的端口文件；
    /// 新启动的实例读取端口文件，把收到的自定义协议URL转交给运行中的实例。
    /// </summary>
    public class SingleInstanceManager
    {
        private const string PortFileName = "SingleInstance.port";

        private readonly string _portFilePath;
        private TcpListener? _listener;

        /// <summary>
        /// 收到其他实例转交的URL（在Socket线程上触发）
        /// </summary>
        public event Action<string>? OnShortUrlReceived;

        public SingleInstanceManager(string? portFilePath = null)
        {
            _portFilePath = portFilePath ?? CommonFolderHelper.GetConfigPath(PortFileName);
        }

        /// <summary>
        /// 已有实例在运行时把URL发给它并返回true；没有实例（端口文件不存在或连接不上）返回false
        /// </summary>
        public bool HasRunningInstanceAndSendUrl(string url)
        {
            try
            {
                // A missing file, or text that is not an integer such as an empty file, counts as
                // no instance, and nothing is sent.
                if (!File.Exists(_portFilePath) ||
                    !int.TryParse(File.ReadAllText(_portFilePath).Trim(), out int port))
                {
                    return false;
                }

                using var client = new TcpClient();
                // A refused connection on a port nobody listens on throws inside Wait and is
                // caught below, so it also returns false.
                if (!client.ConnectAsync(IPAddress.Loopback, port).Wait(TimeSpan.FromSeconds(2)))
                {
                    return false;
                }

                byte[] data = Encoding.UTF8.GetBytes(url);
                // Disposing the stream closes the connection, and that close is what ends the
                // receiver's ReadToEndAsync.
                using (var stream = client.GetStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogWarn(LogModuleType.ShortUrl, "转发URL到已运行实例失败: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 启动本地Socket服务器，端口写入端口文件，接收到的每个连接内容作为一条URL
        /// </summary>
        public void StartServer()
        {
            try
            {
                // Port 0 asks the OS for any free port, which is read back on the next line and
                // written to the file.
                _listener = new TcpListener(IPAddress.Loopback, 0);
                _listener.Start();
                int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                File.WriteAllText(_portFilePath, port.ToString());
                NLogHelper.LogInfo(LogModuleType.ShortUrl, $"单实例Socket服务已启动 port={port}");
                _ = Task.Run(AcceptLoop);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.ShortUrl, "单实例Socket服务启动失败", ex);
            }
        }

        private async Task AcceptLoop()
        {
            var listener = _listener;
            while (listener != null)
            {
                try
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    using var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    string url = (await reader.ReadToEndAsync()).Trim();
                    if (!string.IsNullOrEmpty(url))
                    {
                        OnShortUrlReceived?.Invoke(url);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // An ObjectDisposedException ends the loop; any other failure is logged and
                    // accepting goes on.
                    return;
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.ShortUrl, "单实例Socket服务接收失败", ex);
                }
            }
        }
    }
}
