using System.Data;

namespace Brireria.Base.DB.UpgradeTask
{
    /// <summary>
    /// One schema upgrade step, run on an open connection inside the caller's transaction.
    /// </summary>
    public abstract class AbsDbUpgradeTask
    {
        public abstract void Upgrade(IDbConnection connection);
    }
}
