/*
 * Holds helpers shared by the publish executors. One gives the per-status progress bands used to
 * scale step progress, and another centres a playlist-sized preview rectangle on the primary
 * screen.
 */
using brireria.Core.Device.Model.Device;
using Brireria.Core.TaskCenter;
using Brireria.Core.Program.Model.Data;
using System.Windows;

namespace Brireria.Core.Program.Publish
{
    public static class PublishUtils
    {
        /// <summary>
        /// 获取进度区间 A待处理 B连接设备 C发送数据 D等待发送结果
        /// </summary>
        /// <returns></returns>
        public static Dictionary<CustomTaskStatus, (double Min, double Max)> GetProgressRange()
        {
            // Returns the single static dictionary rather than a copy, so a change made by any
            // caller affects every later call.
            return mProgressRanges;
        }

        private static readonly Dictionary<CustomTaskStatus, (double Min, double Max)> mProgressRanges = new()
        {
            { CustomTaskStatus.Pending, (0, 0) },
            { CustomTaskStatus.Connect, (0, 0) },
            { CustomTaskStatus.Send, (0, 30) },
            { CustomTaskStatus.Waiting, (30, 100) }
        };

        public static PlayRect getPreviewRect(PlayListData playListModel)
        {
            PlayRect rect = new PlayRect();
            rect.Width = (int)playListModel.Width;
            rect.Height = (int)playListModel.Height;
            // Centres the rectangle on the primary screen using integer division, then lifts it 15
            // pixels. For example, a 1920×1080 screen and an 800×600 playlist give X = 960 − 400 =
            // 560 and Y = 540 − 300 − 15 = 225.
            rect.X = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2 - rect.Width / 2;
            rect.Y = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2 - rect.Height / 2 - 15;
            return rect;
        }
    }
}
