/*
 * Shared base for GIF property panels. It holds the bindable image name and a replace command,
 * which opens a modal replace dialog for the selected widget as GIF media and does nothing when no
 * widget is selected.
 */
using System.Windows.Input;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.View;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Program.ViewModel.RightProperty.Gif
{
    public abstract class GifPropertyBaseViewModel : WidgetPropertyBaseViewModel
    {
        private string _imageName;

        protected GifPropertyBaseViewModel()
        {
            ReplaceBtnCommand = new DelegateCommand<object>(OnReplaceBtnCommand,_=>true);
        }

        public string ImageName
        {
            get => _imageName;
            set
            {
                SetProperty(ref _imageName, value);
            }
        }


        public ICommand ReplaceBtnCommand { get; set; }
        protected void OnReplaceBtnCommand(object obj)
        {
            if (SelectWidget == null) return;
            new ReplaceWindow(MediaTypeEnum.GIF, SelectWidget).ShowDialog();
        }
    }
}
