/*
 * Code-behind for a page that lets its view model intercept text pasted into the user name and
 * password fields.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.CloudServer
{
    /// <summary>
    /// CloudServerView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudServerView : LifecyclePage
    {
        public CloudServerView()
        {
            InitializeComponent();
            // Both fields share one paste handler, so pasted text reaches the view model whichever
            // field receives it.
            DataObject.AddPastingHandler(UserName, OnPaste);
            DataObject.AddPastingHandler(PasswordBox, OnPaste);
        }

        /// <summary>
        /// Runs only for non-empty text and when the DataContext is a CloudServerControlVM. If the
        /// view model's OnPaste returns true, the default paste is cancelled and the event is
        /// handled. Otherwise the text is inserted normally.
        /// </summary>
        void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string content = (string)e.DataObject.GetData(DataFormats.Text);
                if (string.IsNullOrEmpty(content)) return;
                if (DataContext is not CloudServerControlVM viewModel) return;
                if (viewModel.OnPaste(content)) { e.CancelCommand(); e.Handled = true; }
            }
        }
    }
}
