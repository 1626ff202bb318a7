/*
 * Data access for the schedule-to-playlist mapping table; it adds only an empty constructor over
 * DataAccessBase.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.DbAccess.DataAccess
{
    /// <summary>
    /// 计划2播单映射数据访问层 - 1:1直接映射数据库表
    /// </summary>
    public class Schedule2PlaylistDataAccess : DataAccessBase<Schedule2PlaylistEntity>
    {
        public Schedule2PlaylistDataAccess()
        {
        }

    }
}
