/*
 * Exercises the static StartupUpgradeCoordinator. SetMode must raise ModeChanged only when the
 * mode actually changes. ShowPromptText must be true only for LegacyDbMigration, and other modes
 * must give empty prompt texts.
 */
using Main.Startup;

namespace Brireria.Tests.Main;

/// <summary>
/// The start-up upgrade mode that MainWindowViewModel sets and SelfUpgradePage reads (it touches no
/// WPF type on these paths).
/// </summary>
public class StartupUpgradeCoordinatorTests
{
    [Fact]
    public void ModeChangedRaisedOnlyOnRealTransitionsAndPromptOnlyForLegacyMigration()
    {
        int raised = 0;
        void OnChanged() => raised++;
        StartupUpgradeCoordinator.ModeChanged += OnChanged;
        try
        {
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
            // Setting the same mode a second time must not raise the event, so the count stays at
            // 1.
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
            Assert.Equal(1, raised);
            Assert.False(StartupUpgradeCoordinator.ShowPromptText);
            Assert.Equal((string.Empty, string.Empty), StartupUpgradeCoordinator.GetPromptTexts());

            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.LegacyDbMigration);
            Assert.Equal(2, raised);
            Assert.True(StartupUpgradeCoordinator.ShowPromptText);

            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.None);
            Assert.Equal(3, raised);
            Assert.False(StartupUpgradeCoordinator.ShowPromptText);
        }
        finally
        {
            StartupUpgradeCoordinator.ModeChanged -= OnChanged;
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.None);
        }
    }
}
