using System.Collections.ObjectModel;
using System.Windows;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// Lists the terminals a batch operation failed on, with the reason for each.
    /// </summary>
    public partial class BatchOperationDetail : Window
    {
        public BatchOperationDetail(string title, ObservableCollection<DeviceOperation> details)
        {
            InitializeComponent();
            Title = title;
            DetailGrid.ItemsSource = details;
        }
    }
}
