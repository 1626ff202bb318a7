/*
 * Data access for the schedule table; it adds only an empty constructor over DataAccessBase for
 * ScheduleEntity.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    /// <summary>
    /// 计划表数据访问层 - 1:1直接映射数据库表
    /// </summary>
    public class ScheduleDataAccess : DataAccessBase<ScheduleEntity>
    {
        public ScheduleDataAccess()
        {
        }

    }
}
