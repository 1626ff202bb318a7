/*
 * Gives callers an IDatabase over an open SQLite file while holding one lock object per file, so
 * work on the same file from different threads runs one after another. Locks are looked up by full
 * path; NvDbManager takes the same lock before creating the file, and TryExecuteWithWriteLock
 * takes it before opening an existing file, running the action and disposing the connection.
 * QueryTable checks sqlite_master for the table first, then reads every row as a dynamic object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;
using Brireria.Base.Log;

namespace Brireria.Base.DB.DapperData
{
    /// <summary>
    /// An open SQLite database handed to the callers of SqlBaseFixture.
    /// </summary>
    public interface IDatabase
    {
        IDbConnection Connection { get; }

        /// <summary>All rows of a table, or null when the table cannot be read.</summary>
        IEnumerable<dynamic> QueryTable(string tableName);
    }

    /// <summary>
    /// Opens SQLite files and serialises the work done on each file (one lock per file path).
    /// </summary>
    public class SqlBaseFixture
    {
        private static readonly SqlBaseFixture Instance = new SqlBaseFixture();
        /// <summary>
        /// Keys are full paths compared case-insensitively, so "data\a.db" and "C:\App\DATA\A.db"
        /// that resolve to the same file share one lock object.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static SqlBaseFixture GetInstance() => Instance;

        /// <summary>
        /// Path.GetFullPath resolves a relative path against the current directory at call time, so
        /// the lock found depends on it.
        /// </summary>
        internal static object GetLock(string dbPath) => Locks.GetOrAdd(Path.GetFullPath(dbPath), _ => new object());

        internal static SqliteConnection Open(string dbPath, bool create)
        {
            // With create false the mode is ReadWrite, so a missing file makes Open throw instead
            // of creating an empty database; with pooling off, each connection opened here is its
            // own and is not kept in a pool.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = dbPath,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs the action on the existing database file while holding its lock; false when the file cannot be opened.
        /// </summary>
        public bool TryExecuteWithWriteLock(string dbPath, Action<IDatabase> action)
        {
            lock (GetLock(dbPath))
            {
                SqliteConnection connection;
                try
                {
                    connection = Open(dbPath, false);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DataBaseOperation, "打开数据库失败: " + dbPath, ex);
                    return false;
                }
                // An exception from the action is not caught here; it leaves the method after the
                // connection is disposed and the lock is released.
                using (connection)
                {
                    action(new Database(connection));
                }
                return true;
            }
        }

        private sealed class Database : IDatabase
        {
            private readonly SqliteConnection _connection;

            public Database(SqliteConnection connection)
            {
                _connection = connection;
            }

            public IDbConnection Connection => _connection;

            public IEnumerable<dynamic> QueryTable(string tableName)
            {
                try
                {
                    // The name goes in as a parameter for the existence check, so a name that
                    // matches no table returns null without running the SELECT.
                    var exists = _connection.ExecuteScalar<long>("SELECT COUNT(1) FROM sqlite_master WHERE type = 'table' AND name = @Name;", new { Name = tableName });
                    if (exists == 0)
                    {
                        return null;
                    }
                    // The name is quoted as an identifier with inner double quotes doubled, e.g.
                    // my"t becomes "my""t", and the rows are collected into a list before
                    // returning.
                    return _connection.Query("SELECT * FROM \"" + tableName.Replace("\"", "\"\"") + "\";").ToList();
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DataBaseOperation, "读取表失败: " + tableName, ex);
                    return null;
                }
            }
        }
    }
}
