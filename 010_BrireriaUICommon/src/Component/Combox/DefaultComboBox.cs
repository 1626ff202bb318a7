/*
 * A ComboBox subclass that adds a PopupWidth dependency property of type double, so a style or
 * template can bind the width of the drop-down to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Combox
{
    /// <summary>
    /// 默认样式的 ComboBox
    /// </summary>
    public class DefaultComboBox : ComboBox
    {
        /// <summary>
        /// No metadata is passed, so PopupWidth defaults to 0.0 until it is set.
        /// </summary>
        public static readonly DependencyProperty PopupWidthProperty =
         DependencyProperty.Register(nameof(PopupWidth), typeof(double), typeof(DefaultComboBox));

        public double PopupWidth
        {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }
    }
}
