/*
 * Image-source dependency properties let XAML set or bind the toggle and error images of a home
 * settings item. The constructor only loads the layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// MonitorHomeSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorHomeSettingItemView : UserControl
    {
        /// <summary>
        /// Registered with a null default, so no toggle image appears until a value is set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty ToggleImagePathProperty =
            DependencyProperty.Register("ToggleImagePath", typeof(ImageSource), typeof(MonitorHomeSettingItemView),
                new PropertyMetadata(null));

        public ImageSource ToggleImagePath
        {
            get { return (ImageSource)GetValue(ToggleImagePathProperty); }
            set { SetValue(ToggleImagePathProperty, value); }
        }

        /// <summary>
        /// Follows the same pattern for the error image, which is also null by default.
        /// </summary>
        public static readonly DependencyProperty ErrorImagePathProperty =
            DependencyProperty.Register("ErrorImagePath", typeof(ImageSource), typeof(MonitorHomeSettingItemView),
                new PropertyMetadata(null));

        public ImageSource ErrorImagePath
        {
            get { return (ImageSource)GetValue(ErrorImagePathProperty); }
            set { SetValue(ErrorImagePathProperty, value); }
        }

        public MonitorHomeSettingItemView()
        {
            InitializeComponent();
        }
    }
}
