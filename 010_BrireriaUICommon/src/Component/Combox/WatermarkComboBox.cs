/*
 * A ComboBox subclass that adds a WatermarkTips string dependency property, so a template can bind
 * the hint text to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Combox
{
    /// <summary>
    /// 带提示水印的 ComboBox
    /// </summary>
    public class WatermarkComboBox : ComboBox
    {
        /// <summary>
        /// No metadata is passed, so WatermarkTips is null until it is set.
        /// </summary>
        public static readonly DependencyProperty WatermarkTipsProperty =
         DependencyProperty.Register(nameof(WatermarkTips), typeof(string), typeof(WatermarkComboBox));

        public string WatermarkTips
        {
            get { return (string)GetValue(WatermarkTipsProperty); }
            set { SetValue(WatermarkTipsProperty, value); }
        }
    }
}
