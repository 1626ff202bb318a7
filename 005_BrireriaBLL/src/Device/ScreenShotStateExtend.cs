using System.Windows.Media;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// 屏幕截图状态 扩展类
    /// </summary>
    public static class ScreenShotStateExtend
    {
        /// <summary>
        /// 将 屏幕截图状态 转换为图片资源
        /// </summary>
        /// <param name="screenShotState">屏幕截图 状态</param>
        public static ImageSource ConvertToImage(this ScreenShotState screenShotState)
        {
            // Each case returns the image from the resource dictionary, so it must hold these
            // keys. Any state not listed, including ScreenShot and ManualScreenShot, returns null,
            // and callers must handle a null image.
            switch (screenShotState)
            {
                case ScreenShotState.None:
                    {
                        return ResourceDictionaryManager.GetResourceObj<ImageSource>("ScreenShot_NoneDrawingImage");
                    }
                case ScreenShotState.Offline:
                // Offline, LogOut and VersionLow all show the same logout icon. To give one its
                // own icon, move it into its own case.
                case ScreenShotState.LogOut:
                case ScreenShotState.VersionLow:
                    {
                        return ResourceDictionaryManager.GetResourceObj<ImageSource>("ScreenShot_LogOutDrawingImage");
                    }
                case ScreenShotState.OutsideSource:
                    {
                        return ResourceDictionaryManager.GetResourceObj<ImageSource>("ScreenShot_OutsideSourceDrawingImage");
                    }
                case ScreenShotState.NoProgramPlay:
                    {
                        return ResourceDictionaryManager.GetResourceObj<ImageSource>("ScreenShot_NoProgramPlayDrawingImage");
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// 是否 显示 图片
        /// </summary>
        /// <param name="screenShotState"> 屏幕截图状态</param>
        public static bool IsDisplayScreenShot(this ScreenShotState screenShotState)
        {
            // True only for ManualScreenShot and ScreenShot. These are exactly the states
            // ConvertToImage returns null for, so a real screenshot is shown instead of an icon.
            return screenShotState == ScreenShotState.ManualScreenShot
                || screenShotState == ScreenShotState.ScreenShot;
        }

        /// <summary>
        /// 是否为 截图状态
        /// </summary>
        /// <param name="screenShotState"> 屏幕截图状态</param>
        public static bool IsScreenShot(this ScreenShotState screenShotState)
        {
            // Same test as IsDisplayScreenShot. If one set of states changes, the other must
            // change to match.
            return screenShotState == ScreenShotState.ScreenShot
                || screenShotState == ScreenShotState.ManualScreenShot;
        }
    }
}
