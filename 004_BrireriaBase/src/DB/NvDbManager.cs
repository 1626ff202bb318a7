using System.IO;
using Brireria.Base.DB.DapperData;
using Brireria.Base.Log;
using Config;

namespace Brireria.Base.DB
{
    /// <summary>
    /// The program's database file (CommonFolderHelper.DbPath): whether this start is the first with it, and creating it.
    /// </summary>
    public class NvDbManager
    {
        private static readonly object SyncRoot = new object();
        private static NvDbManager _instance;

        private NvDbManager()
        {
            DbPath = CommonFolderHelper.DbPath;
            IsFirstInit = !File.Exists(DbPath);
        }

        public static NvDbManager Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    return _instance ??= new NvDbManager();
                }
            }
        }

        public string DbPath { get; }

        /// <summary>
        /// True when the database file did not exist before this start.
        /// </summary>
        public bool IsFirstInit { get; }

        /// <summary>
        /// Creates the database file when missing; tables are created by their DataAccessBase on first use.
        /// </summary>
        public void Upgrade()
        {
            lock (SqlBaseFixture.GetLock(DbPath))
            {
                using var connection = SqlBaseFixture.Open(DbPath, true);
            }
            NLogHelper.LogInfo(LogModuleType.DataBaseOperation, "数据库已就绪: " + DbPath + ", IsFirstInit=" + IsFirstInit);
        }
    }
}
