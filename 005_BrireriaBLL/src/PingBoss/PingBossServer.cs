/*
 * Thin wrapper over a CouldHttpHelper that is created once per instance. It fetches an
 * RcfgxResponseV2 from a server URL, downloads a URL to a local file, and resolves cache paths
 * inside a fixed media folder.
 */
using PingBoss;
using PingBoss.Mode;

using Config;
using System.Security.Cryptography;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.PingBoss
{
    public class PingBossServer
    {
        readonly CouldHttpHelper _couldHelper;
        /// <summary>
        /// Folder name passed to every cache-path lookup.
        /// </summary>
        const string _mediaName = "CouldFile";

        public PingBossServer() 
        {
            _couldHelper = new CouldHttpHelper();
        }

        public RcfgxResponseV2? GetRcfgxResponseNew(string serverUrl)
        {
            return _couldHelper.GetObjectResponse<RcfgxResponseV2>(serverUrl, "");
        }

        public bool DownLoadResponse(string desFilePath,string url)
        {
            return _couldHelper.DownLoadResponse(desFilePath, url);
        }

        public string GetTempFilePath(string fileName)
        {
            return CommonFolderHelper.GetCachePath(fileName, _mediaName);
        }
    }
}
