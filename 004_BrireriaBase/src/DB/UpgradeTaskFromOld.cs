using Brireria.Base.Log;
using System.Data;

namespace Brireria.Base.DB.UpgradeTask
{
    /// <summary>
    /// Upgrade of a copied legacy database, starting at the index of its version in the legacy version list.
    /// No layout change between the legacy versions is known, so the copy is read as it is;
    /// a change found later goes here as a step for the versions after the start index.
    /// </summary>
    public class UpgradeTaskFromOld : AbsDbUpgradeTask
    {
        private readonly int _fromVersionIndex;

        public UpgradeTaskFromOld(int fromVersionIndex)
        {
            _fromVersionIndex = fromVersionIndex;
        }

        public override void Upgrade(IDbConnection connection)
        {
            NLogHelper.LogInfo(LogModuleType.VPlayerV1, "旧版本数据库升级, 起始版本序号: " + _fromVersionIndex + ", 数据库: " + connection.Database);
        }
    }
}
