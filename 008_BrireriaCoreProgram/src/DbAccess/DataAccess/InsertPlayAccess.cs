using Brireria.Base.DB.DAL.DapperData;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    /// <summary>
    /// 插播数据访问层
    /// </summary>
    public class InsertPlayAccess : DataAccessBase<InsertPlayEntity>
    {
    }

    /// <summary>
    /// 插播计划数据访问层
    /// </summary>
    public class InsertPlay2ScheduleAccess : DataAccessBase<InsertPlay2ScheduleEntity>
    {
    }
}
