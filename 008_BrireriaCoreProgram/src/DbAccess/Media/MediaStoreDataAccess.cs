using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.DB.DAL.DBModels;

namespace Brireria.Core.Program.DbAccess.Media
{
    /// <summary>
    /// 媒体库数据访问层
    /// </summary>
    public class MediaStoreDataAccess : DataAccessBase<MediaStoreEntity>
    {
    }
}
