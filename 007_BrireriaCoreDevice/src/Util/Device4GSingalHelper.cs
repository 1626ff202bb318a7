/*
 * Maps an integer 4G signal level to the icon and tip text shown for it, reading both from the
 * shared resource dictionary by key. Both methods take the same level scale, -1 for an error and 0
 * to 5 for quality, so a caller passes one reading to each to get a matching image and message.
 */
using Brireria.Base.Utils.Helper;
using System.Windows.Media;

namespace Brireria.Core.Device.Util
{
    /// <summary>
    /// 设备4G信号
    /// </summary>
    public class Device4GSingalHelper
    {
        /// <summary>
        /// 返回信号ImageSource
        /// 信号异常为-1
        /// 信号质量，范围[0，5]：0 小于-110dBm 1 大于等于-110dBm 小于-100dBm 2 大于等于-100dBm 小于-85dBm 3 大于等于-85dBm 小于-70dBm 4 大于等于-70dBm 小于-55dBm 5 大于等于-55dBm
        /// </summary>
        /// <param name="signal"></param>
        /// <returns></returns>
        public static ImageSource GetSignal4GResource(int signal)
        {
            // Stays null for any level outside -1..5 because the switch has no default, so callers
            // must handle a missing image.
            ImageSource imageSource = null;
            switch (signal)
            {
                case -1:
                    // -1 is the error level and gets its own icon, separate from level 0.
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_ErrorDrawingImage");
                    break;
                case 0:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_0DrawingImage");
                    break;
                case 1:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_1DrawingImage");
                    break;
                case 2:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_2DrawingImage");
                    break;
                case 3:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_3DrawingImage");
                    break;
                case 4:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_4DrawingImage");
                    break;
                case 5:
                    imageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("FourG_Signal_5DrawingImage");
                    break;
            }
            return imageSource;
        }

        /// <summary>
        /// 4G信号提示
        /// 获取设备4G信号
        /// 0|-1：信号异常
        /// 1|2：信号弱
        /// 3|4：信号正常
        /// 5：信号强
        /// </summary>
        /// <param name="signal"></param>
        /// <returns></returns>
        public static string GetSignal4GTips(int signal)
        {
            // Levels outside -1..5 return this empty string rather than null, unlike the image
            // lookup.
            string tips = string.Empty;
            switch (signal)
            {
                case -1:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignlError");
                    break;
                case 0:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl0");
                    break;
                case 1:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl1");
                    break;
                // Levels 1 and 2 share the same resource key, so both show the same weak-signal
                // text.
                case 2:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl1");
                    break;
                case 3:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl2");
                    break;
                // Levels 3 and 4 also share a key, so levels 0 to 5 map to only four distinct
                // tips.
                case 4:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl2");
                    break;
                case 5:
                    tips = ResourceDictionaryManager.GetResource("Monitor_4GSignl3");
                    break;
            }
            return tips;
        }
    }
}
