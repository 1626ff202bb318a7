/*
 * Checks that PlayListManager stores a program in the form the terminal plays and loads it back.
 * The widget's repeat count is folded into its duration, and the total is stored both on the
 * program and in the meta list. The test then records a rename in UndoableHelper, undoes it, saves
 * again and checks the stored name. Finally, it deletes the program.
 */
using Brireria.Base.Utils.Models;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.UndoableHelper;
using Brireria.Tests.Base;

namespace Brireria.Tests.Program;

public class PlayListStoreTests
{
    static PlayListStoreTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void SavedProgramLoadsBackAndAnUndoneRenameIsStoredAgain()
    {
        var manager = NormalSingleton<PlayListManager>.Instance;
        var program = ProgramSamples.Program("store", ProgramSamples.Page("TIMES", 2, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000, repeatCount: 3)));
        Assert.True(manager.AddPlayList(program));

        var loaded = manager.QueryPlayList(program.Uuid)!;
        var widget = loaded.SceneItems.Single().Page.Widgets.Single();
        // Saving folds the widget's repeat count into its duration; the stored total counts the page twice.
        Assert.Equal((15000L, 1L), (widget.Duration, widget.RepeatCount!.Value));
        // Traced: 5000 × 3 = 15000 per page play, and the page plays twice, so the total is 30000.
        // The meta list for Common programs gives the same value.
        Assert.Equal(30000, loaded.TotalDuration);
        Assert.Equal(30000, manager.QueryPlayListMetaList(ProgramType.Common).Single(p => p.Uuid == program.Uuid).TotalDuration);

        var undo = UndoableHelper.GetInstance();
        // Clear empties the shared helper's history, so the undo and redo flags below reflect only
        // this test.
        undo.Clear();
        loaded.Name = "renamed";
        // Add records the undo and redo actions without running them. The name was already set to
        // "renamed" above.
        undo.Add(() => loaded.Name = "store", () => loaded.Name = "renamed");
        Assert.True(manager.ModifyPlayList(loaded));
        // Runs the first action, which puts the name back to "store" in memory. The ModifyPlayList
        // call after it stores that name.
        undo.Undo();
        Assert.True(manager.ModifyPlayList(loaded));

        Assert.Equal("store", manager.QueryPlayList(program.Uuid)!.Name);
        // After the single undo, only a redo is available.
        Assert.True(undo.IsCanRedo);
        Assert.False(undo.IsCanUndo);
        Assert.True(manager.DeletePlayList(program.Uuid));
        Assert.Null(manager.QueryPlayList(program.Uuid));
    }
}
