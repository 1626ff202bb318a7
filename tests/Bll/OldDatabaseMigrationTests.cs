/*
 * Builds a small database of the previous program in a temporary folder and runs the migration's
 * private playlist step on it, to check that the old rows become one stored program. The tables
 * are one chain: a playlist linked to a scene, the scene to a page, the page to a widget
 * container, and the container to a picture widget. The test invokes the step through reflection
 * under the fixture's write lock on that file. It then checks the media path handed to the import
 * callback, the name and width of the stored program, how the widget's duration and repeat count
 * are folded together, and the version rule for rich-text durations.
 */
using System.Reflection;
using Brireria.Base.Utils.Models;
using Brireria.Bll.OldVersionUpgrade;
using Brireria.Base.DB.DapperData;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Tests.Base;
using Microsoft.Data.Sqlite;

namespace Brireria.Tests.Bll;

/// <summary>
/// The first-start migration from the previous program's database (DB.SQLite). DbUpgrade itself first
/// stores its marker through a WPF-bound helper, so the test enters at its program step (as the
/// migration runs it on the copied database); the table names are read from the migration itself.
/// </summary>
public class OldDatabaseMigrationTests
{
    /// <summary>
    /// Static and instance are both included so that one flag set finds the migration's private
    /// constants and its private static method.
    /// </summary>
    private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    [Fact]
    public void OldProgramTablesAreAssembledIntoAStoredProgram_AndOldTextDurationsBecomeMilliseconds()
    {
        // Root is read only for what its getter prepares; the value itself is discarded.
        _ = BaseTestFolders.Root;
        var old = Directory.CreateTempSubdirectory("old-install-").FullName;
        // IsLiteral keeps only const fields, and GetValue(null) reads them without an instance;
        // only names starting with TABLENAME_ are taken.
        var tables = typeof(DataMigrationService).GetFields(Private).Where(f => f.IsLiteral && f.Name.StartsWith("TABLENAME_")).Select(f => (string)f.GetValue(null)!).ToList();
        // The prefix is what precedes "page" in the single name ending with "_page", so a name
        // such as abc_page gives abc_. Single throws if no table name ends that way, or if more
        // than one does.
        var prefix = tables.Single(t => t.EndsWith("_page"))[..^"page".Length];
        string Id() => Guid.NewGuid().ToString();
        // Fresh identifiers make the playlist queried at the end this run's own, even in a shared
        // program store.
        var (playlist, scene, page, container, widget) = (Id(), Id(), Id(), Id(), Id());
        // The coordinates are JSON strings, not numbers, and the same layout is used for the
        // container and for the widget.
        var layout = "{\"x\":\"0\",\"y\":\"0\",\"width\":\"960\",\"height\":\"540\"}";
        // Each row names a table suffix, its comma-separated columns and one row of values. The
        // widget has a duration of 5000 and a repeat count of 2, which the assertions below rely
        // on.
        var rows = new (string Table, string Columns, object[] Values)[]
        {
            ("playlist", "uuid,name,width,height", [playlist, "old-show", 1920, 1080]),
            ("relation_playlist2scene", "playlistuuid,sceneuuid", [playlist, scene]),
            ("scene", "uuid,name,rules,repeatcount", [scene, "scene", "TIMES", 1]),
            ("relation_scene2page", "sceneuuid,pageuuid", [scene, page]),
            ("page", "uuid,name", [page, "page"]),
            ("relation_page2widget", "pageuuid,widgetuuid,widgetContaineruuid", [page, Id(), container]),
            ("widgetcontainer", "uuid,name,layout", [container, "window", layout]),
            ("relation_widgetContainer2widget", "widgetContaineruuid,widgetuuid", [container, widget]),
            ("widget", "uuid,name,type,duration,repeatcount,datasource,layout", [widget, "pic", "PICTURE", 5000, 2, "/old/media/pic.png", layout]),
        };
        var path = Path.Combine(old, "DB.SQLite");
        // With pooling off, disposing the connection closes the file before the migration opens
        // it.
        using (var db = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
        {
            db.Open();
            foreach (var row in rows)
            {
                // The columns are declared without types, which SQLite accepts.
                new SqliteCommand($"CREATE TABLE \"{prefix + row.Table}\" ({row.Columns});", db).ExecuteNonQuery();
                // One placeholder @p0, @p1, … is generated per value, so the names match the
                // parameters added next.
                var insert = new SqliteCommand($"INSERT INTO \"{prefix + row.Table}\" ({row.Columns}) VALUES ({string.Join(",", row.Values.Select((_, i) => "@p" + i))});", db);
                for (var i = 0; i < row.Values.Length; i++) insert.Parameters.AddWithValue("@p" + i, row.Values[i]);
                insert.ExecuteNonQuery();
            }
        }

        var imported = new List<string>();
        // The arguments are, in order: a predicate that accepts every widget, the open connection,
        // a no-op widget callback, a callback that records the first argument of each media
        // import, the old version string, null, and the old install folder.
        Assert.True(SqlBaseFixture.GetInstance().TryExecuteWithWriteLock(path, db =>
            typeof(DataMigrationService).GetMethod("UpgradePlaylist", Private)!.Invoke(null,
                [(Func<WidgetData, bool>)(_ => true), db, (Action<WidgetData, string>)((_, _) => { }), (Action<string, string>)((source, _) => imported.Add(source)), "V1.2.0.S3.M9", null, old])));

        // Exactly one import is expected, and it carries the widget's old datasource path.
        Assert.Equal(["/old/media/pic.png"], imported);
        // The migrated program is found under the old playlist's uuid.
        var program = NormalSingleton<PlayListManager>.Instance.QueryPlayList(playlist)!;
        Assert.Equal(("old-show", 1920d), (program.Name, program.Width));
        // The repeat count is folded into the duration when the migrated program is stored.
        var stored = program.SceneItems.Single().Page.WidgetContainers.Single().Contents.Widgets.Single();
        // 5000 × 2 repeats gives a duration of 10000, and the repeat count becomes 1.
        Assert.Equal((10000L, 1L), (stored.Duration, stored.RepeatCount!.Value));
        // Rich-text durations were seconds before V1.2.0.S3.M10; an unknown version counts as the first.
        Assert.Equal(5000, OldDbDurationMigrationPolicy.NormalizeArchTextWidgetTableDurationMillis(5, "V1.2.0.S3.M9"));
        // M10 is not earlier than M10, so the value is already in milliseconds and is kept.
        Assert.Equal(5000, OldDbDurationMigrationPolicy.NormalizeArchTextWidgetTableDurationMillis(5000, "V1.2.0.S3.M10"));
        // The lowercase form is not recognised as a version, so it counts as the first one and 5
        // seconds become 5000.
        Assert.Equal(5000, OldDbDurationMigrationPolicy.NormalizeArchTextWidgetTableDurationMillis(5, "v1.2.0.s3.m11"));
    }
}
