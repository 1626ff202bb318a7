using System;

namespace Brireria.Base.DB.DAL.DBModels
{
    /// <summary>
    /// Base of the rows stored through DataAccessBase: creation and update time.
    /// </summary>
    public class DBBaseEntity
    {
        public DateTime CreatedTime { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
