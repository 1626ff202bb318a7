/*
 * Code-behind for the configuration page that only loads its markup and holds no logic of its own.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View.Configuration
{
    /// <summary>
    /// ConfigurationPage.xaml 配置页（终端升级），数据见 ConfigurationViewModel
    /// </summary>
    public partial class ConfigurationPage : LifecyclePage
    {
        public ConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
