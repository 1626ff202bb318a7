/*
 * Implements the upgrade repository contract with fixed answers and no device traffic. Each
 * callback method passes a constant result to the inherited ToUiThread helper and ignores its
 * arguments.
 */
using Brireria.Base.Log;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Base.Network;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Core.Device.Control.Upgrade.Local
{
    public class DemoUpgradeRepository : BaseRepository, IUpgradeRepository
    {
        public const string FILE_PATHPRE = "/sdcard/nova/viplex_terminal/cache/";

        public DemoUpgradeRepository(DeviceModel deviceModel) : base(deviceModel)
        {
            
        }

        public void DeleteFile(string fileName, long? fileSize, Action<ResultData<bool>> onResult)
        {
            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

        public Task<ResultData<bool>> FeasibilityVerification(string upgradePageInfo)
        {
            // Returns a task that has already completed, so awaiting it never waits, and the
            // feasibility check always reports false.
            return Task.FromResult(ResultData<bool>.Success(false));
        }

        public void FileIsExist(string fileName, string fileMd5, long? fileSize, Action<ResultData<bool>> onResult)
        {
            // Always reports the file as absent, while delete, upload and send all report success.
            ToUiThread(onResult, ResultData<bool>.Success(false));
        }

        public void SendUpgrade(UpgradeParameter upgradeParameter, UpgradeTask task, long? fileSize, Action<ResultData<bool>> onResult)
        {
            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

        public void UploadFile(string fileName, string localPath, long? fileSize, Action<ResultData<bool>> onResult, Action<long, long> onProgress)
        {
            ToUiThread(onResult, ResultData<bool>.Success(true));
        }
    }
}
