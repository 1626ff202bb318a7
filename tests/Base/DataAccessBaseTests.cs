/*
 * Exercises DataAccessBase against the program's SQLite database under the temporary data folder.
 * One test inserts, reads, updates, counts, runs raw SQL on and deletes a string-keyed entity with
 * an enum, a bool and a quoted note. The other creates a Counter table that has no Name column,
 * then checks that int keys are numbered on insert and that Name can still be written and read
 * back.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.DB.DAL.DBModels;
using Config;
using Microsoft.Data.Sqlite;

namespace Brireria.Tests.Base;

public enum RoundTripKind { First, Second }

/// <summary>
/// The raw SQL in RoundTripAccess hard-codes this table name. CounterEntity has no attribute; the
/// second test creates its table as Counter.
/// </summary>
[Table("RoundTripTest")]
public class RoundTripEntity : DBBaseEntity
{
    [Key]
    public string Id { get; set; } = "";
    public int Count { get; set; }
    public RoundTripKind Kind { get; set; }
    public bool Flag { get; set; }
    public string? Note { get; set; }
}

public class CounterEntity
{
    [Key]
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class RoundTripAccess : DataAccessBase<RoundTripEntity>
{
    public int RenameAll(string note) => ExecuteWriteSql("UPDATE RoundTripTest SET Note = @Note;", new { Note = note });
    /// <summary>
    /// COUNT(1) returns exactly one row, so Single takes the count.
    /// </summary>
    public int CountBySql(RoundTripKind kind) => QueryBySql<int>("SELECT COUNT(1) FROM RoundTripTest WHERE Kind = @Kind;", new { Kind = (int)kind }).Single();
}

public class CounterAccess : DataAccessBase<CounterEntity> { }

public class DataAccessBaseTests
{
    static DataAccessBaseTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void DataAccessBase_RoundTripsEntityInTheProgramDatabase()
    {
        var access = new RoundTripAccess();
        var id = Guid.NewGuid().ToString();
        // The apostrophe would break a statement that pasted the value inside quotes, so reading
        // it back shows it went in as a parameter.
        var entity = new RoundTripEntity { Id = id, Count = 3, Kind = RoundTripKind.Second, Flag = true, Note = "a'b" };

        Assert.Same(entity, access.Insert(entity));
        Assert.StartsWith(BaseTestFolders.Root, CommonFolderHelper.DbPath);
        Assert.True(File.Exists(CommonFolderHelper.DbPath));

        var read = access.SelectByPrimaryKey(id);
        Assert.Equal((3, RoundTripKind.Second, true, "a'b"), (read.Count, read.Kind, read.Flag, read.Note));
        // CreatedTime comes from DBBaseEntity and is never set here, so it must be filled on
        // insert.
        Assert.NotEqual(default, read.CreatedTime);

        read.Count = 4;
        Assert.True(access.Update(read));
        Assert.Equal(4, access.Select(x => x.Id == id).Single().Count);
        Assert.Equal(1, access.Count(x => x.Id == id && x.Kind == RoundTripKind.Second));
        // The database is shared, so other rows may exist; that is why these checks use >= 1 and
        // why RenameAll changes every row.
        Assert.True(access.CountBySql(RoundTripKind.Second) >= 1);
        Assert.True(access.RenameAll("renamed") >= 1);
        Assert.Equal("renamed", access.SelectByPrimaryKey(id).Note);

        Assert.True(access.Delete(x => x.Id == id));
        Assert.Null(access.SelectByPrimaryKey(id));
        // The row is gone, so updating the original entity matches nothing and reports false.
        Assert.False(access.Update(entity));
    }

    [Fact]
    public void DataAccessBase_NumbersIntKeysAndAddsColumnsMissingFromAnOlderTable()
    {
        // The table is made beforehand with only Id, as an older database would have it, so
        // CounterAccess must add Name before the inserts can store it.
        using (var connection = new SqliteConnection("Data Source=" + CommonFolderHelper.DbPath))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS Counter (Id INTEGER PRIMARY KEY);";
            command.ExecuteNonQuery();
        }
        var access = new CounterAccess();

        var first = access.Insert(new CounterEntity { Name = "one" });
        var second = access.Insert(new CounterEntity { Name = "two" });

        Assert.True(first.Id > 0);
        // Keys continue from the table's largest Id, so the second insert gets the first key plus
        // one, e.g. 5 then 6.
        Assert.Equal(first.Id + 1, second.Id);
        Assert.Equal("two", access.SelectByPrimaryKey(second.Id).Name);
        Assert.True(access.InsertList(new[] { new CounterEntity { Name = "three" } }));
        Assert.Contains(access.Entities, e => e.Name == "three");
    }
}
