using System.Diagnostics;
using System.IO;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using brireria.Core.Device.Model.Device;
using Config;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// Preparation of a program for the local preview.
    /// </summary>
    public static class Preview
    {
        /// <summary>
        /// Makes every page of the (copied) program playable in the preview: a page without a
        /// rule plays by times, and at least once.
        /// </summary>
        public static void PreviewCovert(PlayListData data)
        {
            foreach (var scene in data?.SceneItems ?? [])
            {
                if (scene == null)
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(scene.Rules))
                {
                    scene.Rules = "TIMES";
                }
                if (scene.RepeatCount < 1)
                {
                    scene.RepeatCount = 1;
                }
            }
        }

        /// <summary>
        /// File name of the preview player shipped beside the program.
        /// </summary>
        public const string PlayerFileName = "ProgramPreview.exe";

        private static Process? _player;

        /// <summary>
        /// Writes the preview plan of the program and hands it to the preview player, starting
        /// at page <paramref name="sceneIndex"/>. A running player is closed and started again
        /// with the new plan, so there is only ever one. False when the plan cannot be written or
        /// the player is missing.
        /// </summary>
        public static bool TryStartOrActivatePreview(PlayListData playList, DeviceModel? deviceModel, int sceneIndex)
        {
            var fonts = new PriviewFonts();
            var planPath = Publish.PublishPlaylist(playList, deviceModel, fonts, true);
            if (string.IsNullOrEmpty(planPath))
            {
                return false;
            }

            var playerPath = CommonFolderHelper.GetStartupPath(PlayerFileName);
            if (!File.Exists(playerPath))
            {
                NLogHelper.LogError(LogModuleType.Project, $"预览播放器不存在: {playerPath}");
                return false;
            }

            if (_player is { HasExited: false })
            {
                _player.Kill();
            }
            var startInfo = new ProcessStartInfo(playerPath) { UseShellExecute = false };
            startInfo.ArgumentList.Add(planPath);
            startInfo.ArgumentList.Add(sceneIndex.ToString());
            foreach (var font in fonts.FontInfos.Where(f => !string.IsNullOrEmpty(f.FontPath)))
            {
                startInfo.ArgumentList.Add(font.FontPath);
            }
            _player = Process.Start(startInfo);
            return _player != null;
        }
    }
}
