/*
 * Maps the public simple-typed properties of T to columns of one SQLite table and offers insert,
 * update, delete and query on it. The table name, columns, key and key kind are worked out once
 * per T in static fields. Each public call goes through Run, which holds the lock
 * SqlBaseFixture.GetLock returns for the path. Run opens a fresh connection, ensures the table and
 * columns exist, runs the work and turns any exception into a logged failure value.
 * RunInTransaction commits only when the work returns true. Predicate selects and deletes load the
 * whole table and filter in memory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;
using Microsoft.Data.Sqlite;
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Base.DB.DapperData;
using Brireria.Base.Log;
using Config;

namespace Brireria.Base.DB.DAL.DapperData
{
    /// <summary>
    /// Stores entities of type T in one table of the program's SQLite database (CommonFolderHelper.DbPath).
    /// The table is named by [Table] or by the class name without "Entity", keyed by the [Key] property,
    /// and is created (or given its missing columns) on first use.
    /// </summary>
    public class DataAccessBase<T> where T : class
    {
        /// <summary>
        /// Static fields of a generic class are separate for each T, so this holds path-plus-table
        /// keys for this T only.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> PreparedTables = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// When a derived class hides an inherited property of the same name, the declaration from
        /// the deepest type is kept, so each name maps to one column.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<NotMappedAttribute>() == null && IsSimple(p.PropertyType))
            .GroupBy(p => p.Name)
            .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
            .ToArray();
        /// <summary>
        /// Lookup order is a [Key] property, then Id, then Uuid. With none, Update, both Deletes
        /// and SelectByPrimaryKey fail inside Run and return their failure value.
        /// </summary>
        private static readonly PropertyInfo KeyProperty = Columns.FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
            ?? Columns.FirstOrDefault(p => p.Name == "Id") ?? Columns.FirstOrDefault(p => p.Name == "Uuid");
        /// <summary>
        /// For example, a class DeviceEntity without [Table] is stored in table Device.
        /// </summary>
        private static readonly string TableName = typeof(T).GetCustomAttribute<TableAttribute>()?.Name
            ?? (typeof(T).Name.EndsWith("Entity") ? typeof(T).Name.Substring(0, typeof(T).Name.Length - 6) : typeof(T).Name);
        /// <summary>
        /// An int or long key is left out of the insert when it is 0, so SQLite assigns it.
        /// </summary>
        private static readonly bool AutoIncrementKey = KeyProperty != null && (KeyProperty.PropertyType == typeof(int) || KeyProperty.PropertyType == typeof(long));

        private readonly string _dbPath;

        public DataAccessBase()
        {
            // Read once, so an instance keeps using the database it was created for.
            _dbPath = CommonFolderHelper.DbPath;
        }

        /// <summary>
        /// All rows of the table.
        /// </summary>
        public List<T> Entities => Run(c => c.Query<T>($"SELECT * FROM {Quote(TableName)};").ToList(), null);

        public T Insert(T entity)
        {
            if (entity == null)
            {
                return null;
            }
            // Returns the same instance with any generated key filled in, or null on failure.
            return Run(c => InsertCore(c, entity) ? entity : null, null);
        }

        public bool InsertList(IEnumerable<T> entities)
        {
            // All stops at the first failed insert, and the transaction then rolls back the whole
            // batch. An empty sequence returns true.
            return RunInTransaction(c => entities.All(e => InsertCore(c, e)));
        }

        public bool Update(T entity)
        {
            if (entity == null)
            {
                return false;
            }
            return Run(c => UpdateCore(c, entity), false);
        }

        public bool UpdateList(IEnumerable<T> entities)
        {
            if (entities == null)
            {
                return false;
            }
            // A single entity whose key matches no row rolls back the whole batch.
            return RunInTransaction(c => entities.All(e => UpdateCore(c, e)));
        }

        public bool Delete(T entity)
        {
            if (entity == null)
            {
                return false;
            }
            return Run(c => c.Execute($"DELETE FROM {Quote(TableName)} WHERE {Quote(KeyProperty.Name)} = @Key;", new { Key = KeyProperty.GetValue(entity) }) > 0, false);
        }

        /// <summary>
        /// Deletes every row matching the predicate.
        /// </summary>
        public bool Delete(Expression<Func<T, bool>> predicate)
        {
            var match = predicate.Compile();
            return RunInTransaction(c =>
            {
                // Every row is tested in memory, and each match is deleted by key in one
                // transaction. The result is true even when nothing matched.
                foreach (var entity in c.Query<T>($"SELECT * FROM {Quote(TableName)};").Where(match).ToList())
                {
                    c.Execute($"DELETE FROM {Quote(TableName)} WHERE {Quote(KeyProperty.Name)} = @Key;", new { Key = KeyProperty.GetValue(entity) });
                }
                return true;
            });
        }

        public T SelectByPrimaryKey(object key)
        {
            // Null both when no row has the key and when the query fails.
            return Run(c => c.QueryFirstOrDefault<T>($"SELECT * FROM {Quote(TableName)} WHERE {Quote(KeyProperty.Name)} = @Key;", new { Key = key }), null);
        }

        public List<T> Select(Expression<Func<T, bool>> predicate)
        {
            var match = predicate.Compile();
            return Run(c => c.Query<T>($"SELECT * FROM {Quote(TableName)};").Where(match).ToList(), new List<T>());
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            // Counts matches in memory, so a failed query counts as 0.
            return Select(predicate).Count;
        }

        /// <summary>
        /// Runs a query with parameters against the database.
        /// </summary>
        protected IEnumerable<TResult> QueryBySql<TResult>(string sql, object param)
        {
            // ToList reads the rows while the connection that Run disposes is still open.
            return Run(c => c.Query<TResult>(sql, param).ToList(), new List<TResult>());
        }

        /// <summary>
        /// Runs a write statement with parameters; the number of rows affected, -1 on failure.
        /// </summary>
        protected int ExecuteWriteSql(string sql, object param)
        {
            return Run(c => c.Execute(sql, param), -1);
        }

        private bool InsertCore(SqliteConnection connection, T entity)
        {
            // Only a default CreatedTime is set, to local time; UpdateTime is left as the caller
            // set it.
            if (entity is DBBaseEntity baseEntity && baseEntity.CreatedTime == default)
            {
                baseEntity.CreatedTime = DateTime.Now;
            }
            // Example: with an int Id of 0, the Id column is omitted and SQLite assigns a row id,
            // say 7. The lines below then store 7 back into Id. A non-zero Id is inserted as
            // given.
            var skipKey = AutoIncrementKey && Convert.ToInt64(KeyProperty.GetValue(entity)) == 0;
            var columns = Columns.Where(p => !(skipKey && p == KeyProperty)).ToList();
            var sql = $"INSERT INTO {Quote(TableName)} ({string.Join(", ", columns.Select(p => Quote(p.Name)))}) VALUES ({string.Join(", ", columns.Select(p => "@" + p.Name))});";
            if (connection.Execute(sql, ToParameters(entity, columns)) != 1)
            {
                return false;
            }
            if (skipKey)
            {
                // last_insert_rowid reports the last insert on this connection, so it must be read
                // here. ChangeType turns the long back into int for int keys.
                var id = connection.ExecuteScalar<long>("SELECT last_insert_rowid();");
                KeyProperty.SetValue(entity, Convert.ChangeType(id, KeyProperty.PropertyType));
            }
            return true;
        }

        private bool UpdateCore(SqliteConnection connection, T entity)
        {
            var columns = Columns.Where(p => p != KeyProperty).ToList();
            var sql = $"UPDATE {Quote(TableName)} SET {string.Join(", ", columns.Select(p => Quote(p.Name) + " = @" + p.Name))} WHERE {Quote(KeyProperty.Name)} = @{KeyProperty.Name};";
            // The SET list omits the key, but the parameters include every column, which supplies
            // the WHERE value. If no row matches, the result is false.
            return connection.Execute(sql, ToParameters(entity, Columns)) > 0;
        }

        private static DynamicParameters ToParameters(T entity, IEnumerable<PropertyInfo> columns)
        {
            var parameters = new DynamicParameters();
            foreach (var property in columns)
            {
                var value = property.GetValue(entity);
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Enums are sent as Int64, so they are stored as numbers in their INTEGER column;
                // a null nullable enum stays null.
                if (value != null && type.IsEnum)
                {
                    value = Convert.ToInt64(value);
                }
                parameters.Add(property.Name, value);
            }
            return parameters;
        }

        private bool RunInTransaction(Func<SqliteConnection, bool> work)
        {
            return Run(c =>
            {
                using var transaction = c.BeginTransaction();
                // A false result rolls back. An exception leaves the transaction uncommitted when
                // it is disposed, and Run turns that into false.
                if (!work(c))
                {
                    transaction.Rollback();
                    return false;
                }
                transaction.Commit();
                return true;
            }, false);
        }

        private TResult Run<TResult>(Func<SqliteConnection, TResult> work, TResult failed)
        {
            try
            {
                lock (SqlBaseFixture.GetLock(_dbPath))
                {
                    using var connection = SqlBaseFixture.Open(_dbPath, true);
                    // Runs before the work, so the first call for a new table or property does not
                    // hit a missing table or column.
                    EnsureTable(connection);
                    return work(connection);
                }
            }
            catch (Exception ex)
            {
                // Errors from EnsureTable or the work are logged and never rethrown; the caller
                // gets its chosen failure value.
                NLogHelper.LogError(LogModuleType.DataBaseOperation, $"数据库操作失败, table: {TableName}", ex);
                return failed;
            }
        }

        private void EnsureTable(SqliteConnection connection)
        {
            var tableKey = _dbPath + "|" + TableName;
            if (PreparedTables.ContainsKey(tableKey))
            {
                return;
            }
            // PRIMARY KEY is applied only when the table is created; columns added later get only
            // a type.
            var definitions = Columns.Select(p => Quote(p.Name) + " " + SqlType(p.PropertyType) + (p == KeyProperty ? " PRIMARY KEY" : ""));
            connection.Execute($"CREATE TABLE IF NOT EXISTS {Quote(TableName)} ({string.Join(", ", definitions)});");
            // Existing names are compared without regard to case, and each missing property is
            // added as a column. Columns are never dropped or retyped here.
            var existing = new HashSet<string>(connection.Query<string>($"SELECT name FROM pragma_table_info(@Table);", new { Table = TableName }), StringComparer.OrdinalIgnoreCase);
            foreach (var property in Columns.Where(p => !existing.Contains(p.Name)))
            {
                connection.Execute($"ALTER TABLE {Quote(TableName)} ADD COLUMN {Quote(property.Name)} {SqlType(property.PropertyType)};");
            }
            PreparedTables[tableKey] = true;
        }

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Any simple type not listed here, such as string, DateTime, Guid or char, is stored
            // as TEXT.
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long)
                || type == typeof(sbyte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
            {
                return "INTEGER";
            }
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "REAL";
            }
            return type == typeof(byte[]) ? "BLOB" : "TEXT";
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable wrappers are unwrapped first, so int? counts as simple, and IsPrimitive
            // already covers bool, char and the numeric types.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            // Counts types from the given one up to object: a class that derives directly from
            // object has depth 2.
            for (var t = type; t != null; t = t.BaseType)
            {
                depth++;
            }
            return depth;
        }

        private static string Quote(string name) => "\"" + name + "\"";
    }
}
