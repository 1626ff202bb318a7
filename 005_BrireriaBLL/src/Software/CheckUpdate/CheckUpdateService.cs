/*
 * Checks for a desktop software update and installs a downloaded package. CheckUpdate reads
 * SoftwareConfig.json and reports its outcome through the callback. It returns the configured
 * check cycle, or 1440 when the config has none or cannot be read. Builds whose version name
 * contains "CTM" report their own version without any network request. Other builds post to a
 * cloud gateway URL, and the callback runs when that response arrives. InstallAppAndReboot
 * extracts only the .exe entries of a zip next to it, refusing entries that resolve outside the
 * target folder, then launches the first extracted .exe elevated with silent-install arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.CheckUpdate;
using brireria.Core.Device.Protocol;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Software.Upgrade;

namespace Brireria.Bll.Software.CheckUpdate;

public class CheckUpdateService : NormalSingleton<CheckUpdateService>
{
    /// <summary>
    /// Reads the update config from the Config folder under the startup path; an empty or
    /// unreadable file gives null rather than an exception here.
    /// </summary>
    private UpdateConfig GetUpdateConfig()
    {
        var config = Config.CommonFolderHelper.GetStartupPath("SoftwareConfig.json", "Config");

        var soft = FileManager.StringFromFile(config);
        if (string.IsNullOrEmpty(soft)) return null;
        return iJsonConvert.DeserializeObject<UpdateConfig>(soft);
    }

    /// <summary>
    /// 检测更新 (callBack code: 0 success -1 domainUrl null)
    /// </summary>
    /// <returns></returns>
    public async Task<int> CheckUpdate(Action<ResultData<CheckUpdateResult>> callback)
    {
        // File reading and JSON parsing run on a thread-pool thread so the caller's thread is not
        // blocked.
        var updateInfo = await Task.Run(GetUpdateConfig);
        if (updateInfo == null)
        {
            callback.Invoke(ResultData<CheckUpdateResult>.Error(CheckUpdateResult.ErrorCodeConfigNull,
                "update config null"
            ));
            return 1440;
        }

        // Builds whose version name contains "CTM" get a result describing their current version,
        // with no download address, and no request is sent.
        if (Config.CommonAppConfig.VersionName.Contains("CTM"))
        {
            var versionInfo = new CheckUpdateResult
            {
                ProductType = Config.CommonAppConfig.DefaultAppDataFolderName,
                ProductModel = Config.CommonAppConfig.DefaultAppDataFolderName,
                ProductVersion = Config.CommonAppConfig.VersionName,
                UpgradeDescription = new UGDescription(),
                Md5 = "00000000000000000000",
                Size = "10240",
                DownloadAddress = "",
                AnnexesDescription = new AnnexesDescription
                {
                    VersionName = Config.CommonAppConfig.VersionName,
                    VersionCode = Config.CommonAppConfig.VersionCode.ToString()
                }
            };
            callback.Invoke(ResultData<CheckUpdateResult>.Success(versionInfo));
            return updateInfo.CheckCycle ?? 1440;
        }

        NLogHelper.LogInfo(LogModuleType.NetWork, $"上位机自升级 开始检查更新");
        // Without a cloud domain no URL can be built, so the callback gets error -1 and the normal
        // cycle is still returned.
        if (string.IsNullOrWhiteSpace(Config.CommonUrl.DomainUrl))
        {
            NLogHelper.LogInfo(LogModuleType.NetWork, "上位机自升级 跳过检查：云端节点未就绪");
            callback.Invoke(ResultData<CheckUpdateResult>.Error(-1, "domain url not ready"));
            return updateInfo.CheckCycle ?? 1440;
        }

        var url = Config.Upgrade.DesktopUpgradeApiUrls.BuildGatewayUrl(
            Config.CommonUrl.DomainUrl,
            "v1/web-backend-service/calrano-desktop-software/check");

        var body = Config.Upgrade.DesktopUpgradeInfoBuilder.BuildForDesktopSelfUpdate();
        var jsonBody = iJsonConvert.SerializeObject(body);
        NLogHelper.LogInfo(LogModuleType.NetWork, $"上位机自升级 请求检查更新 url={url} body={jsonBody}");
        var r = HttpsProtocol.Instance;
        // Only code 200 counts as success. Within that, a null adapter result is reported as
        // CheckUpdateResult.UpToDate rather than as an error.
        HttpResponseCallback<Config.Upgrade.CloudDesktopCheckResponse> c = response =>
        {
            var json = iJsonConvert.SerializeObject(response.Data);
            if (response.Code == 200)
            {
                var apiData = response.Data;
                var info = Brireria.Bll.Software.Upgrade.CheckUpdateResponseAdapter.ToCheckUpdateResult(apiData);
                if (info != null)
                {
                    NLogHelper.LogInfo(LogModuleType.NetWork,
                        $"上位机自升级 检测到新版本 code={response.Code} body={json} 版本={info.ProductVersion}");
                    callback.Invoke(ResultData<CheckUpdateResult>.Success(info));
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.NetWork,
                        $"上位机自升级 已是最新版本 code={response.Code} body={json}");
                    callback.Invoke(ResultData<CheckUpdateResult>.Success(CheckUpdateResult.UpToDate));
                }
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.NetWork,
                    $"上位机自升级 检查更新失败 code={response.Code} body={json} 消息={response.Message}");
                callback.Invoke(ResultData<CheckUpdateResult>.Error(response.Code, response.Message?.ToString()));
            }
        };
        // PostAsync is not awaited, so the cycle is returned at once and the callback fires later
        // when the response arrives.
        r.PostAsync(c, url, null, null, body);
        var result = updateInfo.CheckCycle ?? 1440;
        return result;
    }


    /// <summary>
    /// 解压并以管理员身份打开exe文件 
    /// </summary>
    /// <param name="zipFilePath"></param>
    public void InstallAppAndReboot(string zipFilePath)
    {
        //拉起解压出来的最新安装包软件程序。
        var programPath = UnpackZip(zipFilePath);
        // A package that yields no .exe is deleted so a bad download is not reused, and the
        // failure surfaces as a ZipException.
        if (string.IsNullOrEmpty(programPath))
        {
            // 解压失败时删除下载的安装包。
            FileHelper.TryDeleteFile(zipFilePath);
            throw new ZipException($"unzip file {zipFilePath} failed");
        }

        var process = new Process();
        // With UseShellExecute true, the "runas" verb asks the shell to start the installer
        // elevated; the arguments are passed to that installer.
        process.StartInfo = new ProcessStartInfo
        {
            FileName = programPath,
            Arguments = "/silent /suppressmsgboxes",
            Verb = "runas",
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(programPath)
        };
        process.Start();
    }

    /// <summary>
    /// 解压安装包
    /// </summary>
    /// <param name="zipFilePath"></param>
    private string UnpackZip(string zipFilePath)
    {
        // The extraction folder sits beside the zip and is named after it: "D:\cache\pkg.zip"
        // unpacks into "D:\cache\pkg". The cache path is used only when the zip path has no
        // directory part.
        var cacheFileName = Path.GetFileNameWithoutExtension(zipFilePath);
        var unpackPath = Path.Combine(Path.GetDirectoryName(zipFilePath) ?? Config.CommonFolderHelper.GetCachePath("", "SoftWareUpdate"), cacheFileName);

        //如果存在资源目录则先删除。
        var cacheFolder = new DirectoryInfo(unpackPath);
        // A previous extraction is removed first so stale files cannot be picked up. If the delete
        // fails, the error is only logged and extraction proceeds.
        if (cacheFolder.Exists)
        {
            try
            {
                cacheFolder.Delete(true);
            }
            catch (Exception e)
            {
                NLogHelper.LogError("FileHelper.UnzipFile Folder delete error",e);
            }
        }

        using (var fileInput = new FileStream(zipFilePath, FileMode.Open))
        {
            using (var zipFile = new ZipArchive(fileInput, ZipArchiveMode.Read))
            {
                foreach (var entry in zipFile.Entries)
                {
                    //提取目标文件
                    if (entry.FullName.EndsWith(".exe"))
                    {
                        //解压目标程序
                        var filePath = Path.GetFullPath(Path.Combine(unpackPath, entry.FullName));
                        // Entries such as "../x.exe" resolve outside the extraction folder; any
                        // such entry aborts the whole extraction with null.
                        if (!IsInsideFolder(Path.GetFullPath(unpackPath), filePath))
                        {
                            NLogHelper.LogError(LogModuleType.Error, $"zip entry {entry.FullName} is outside of {unpackPath}");
                            return null;
                        }

                        var folderPath = Path.GetDirectoryName(filePath);

                        //如果目标目录不存在,则创建
                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);
                        }

                        //提取目标文件
                        if (!ZipHelper.ExtractZipEntry(entry, filePath))
                        {
                            return null;
                        }
                    }
                }

                // Returns the first .exe found anywhere under the folder. If no entry was
                // extracted, the folder does not exist and the result is null.
                return Directory.Exists(unpackPath)
                    ? cacheFolder.GetFiles("*", SearchOption.AllDirectories).FirstOrDefault(x => x.FullName.EndsWith(".exe"))?.FullName
                    : null;
            }
        }
    }

    /// <summary>
    /// The separator is appended before the prefix test so that folder "C:\a\pkg" does not accept
    /// "C:\a\pkg2\x.exe". The comparison ignores case.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        var root = Path.EndsInDirectorySeparator(folder) ? folder : folder + Path.DirectorySeparatorChar;
        return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
}
