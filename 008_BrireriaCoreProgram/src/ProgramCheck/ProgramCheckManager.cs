using System.Linq;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program.ProgramCheck
{
    /// <summary>
    /// Checks a program before it is published.
    /// </summary>
    public class ProgramCheckManager
    {
        private static readonly ProgramCheckManager Instance = new();

        public static ProgramCheckManager GetInstance() => Instance;

        /// <summary>
        /// True when the program has no page that holds a widget, directly or in a window.
        /// </summary>
        public bool IsPlayListEmpty(PlayListData playList)
        {
            return playList?.SceneItems == null || !playList.SceneItems.Any(scene =>
                (scene?.Page?.Widgets?.Any(w => w != null) ?? false) ||
                (scene?.Page?.WidgetContainers?.Any(c => c?.Contents?.Widgets?.Any(w => w != null) ?? false) ?? false));
        }
    }
}
