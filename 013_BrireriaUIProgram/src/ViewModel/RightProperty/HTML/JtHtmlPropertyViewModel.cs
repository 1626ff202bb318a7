/*
 * Variant of the HTML property panel that sets IsJt and replaces the base widget handling. It only
 * strips CRLF pairs from the data source, sets the order name and attaches one handler, with no
 * metadata or refresh-period setup. Every widget change is saved, and a DataSource change also
 * runs the program check.
 */
using System.ComponentModel;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.ViewModel.RightProperty.HTML
{
    public class JtHtmlPropertyViewModel : HtmlPropertyViewModel
    {
        public JtHtmlPropertyViewModel()
        {
            IsJt = true;
        }

        protected override void OnSetWidgetData(WidgetData value)
        {
            if (value == null) return;

            if (SelectWidget != null)
            {
                SelectWidget.DataSource = SelectWidget.DataSource.Replace("\r\n", "");
            }
            // Removing the handler before adding it keeps one handler when the same widget is set
            // again.
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            value.PropertyChanged += SelectWidgetPropertyChanged;
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Html"), value.ZOrder);
        }

        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool programCheckStatusChanged = false;
            switch (e.PropertyName)
            {
                case nameof(WidgetData.DataSource):
                    programCheckStatusChanged = true;
                    break;
            }
            SaveWidgetData();

            if (programCheckStatusChanged)
            {
                ProgramCheckAction?.Invoke();
            }
        }
    }
}
