using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using System;
using System.Threading.Tasks;

namespace Brireria.Core.Device.Control.Upgrade.Local
{
    /// <summary>
    /// 升级仓库
    /// </summary>
    public interface IUpgradeRepository
    {
        /// <summary>
        /// 升级前可行性验证
        /// </summary>
        /// <param name="upgradePageInfo"></param>
        /// <returns></returns>
        public Task<ResultData<bool>> FeasibilityVerification(string upgradePageInfo);

        /// <summary>
        /// 板卡是否存在升级包
        /// </summary>
        /// <param name="fileName"></param>
        void FileIsExist(string fileName, string fileMd5, long? fileSize,  Action<ResultData<bool>> onResult);

        /// <summary>
        /// 如果文件已经存在，删除文件
        /// </summary>
        /// <param name="fileName"></param>
        void DeleteFile(string fileName, long? fileSize, Action<ResultData<bool>> onResult);

        /// <summary>
        /// 传输升级包
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="localPath"></param>
        void UploadFile(string fileName, string localPath, long? fileSize, Action<ResultData<bool>> onResult, Action<long, long> onProgress);

        /// <summary>
        /// 执行升级
        /// </summary>
        void SendUpgrade(UpgradeParameter upgradeParameter, UpgradeTask task, long? fileSize, Action<ResultData<bool>> onResult);
    }
}
