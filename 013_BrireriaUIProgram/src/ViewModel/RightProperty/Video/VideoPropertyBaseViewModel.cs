/*
 * Shared base for the video property panels that handles volume and the replace-material command.
 * OnSetWidgetData loads the volume from the widget's VideoMediaData with ModelPropertyChanged
 * detached, so loading does not write back. Afterwards, a VideoVolume edit is stored in the
 * metadata and saved. Derived panels call this base method before attaching their own widget
 * handlers.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Program.View;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Program.ViewModel.RightProperty.Video
{
    public abstract class VideoPropertyBaseViewModel : WidgetPropertyBaseViewModel
    {
        private int _videoVolume;

        protected VideoPropertyBaseViewModel()
        {
            // The command is always executable; OnReplaceBtnCommand itself returns when no widget
            // is selected.
            ReplaceBtnCommand = new DelegateCommand<object>(OnReplaceBtnCommand, arg => true);
        }

        public int VideoVolume
        {
            get { return _videoVolume; }
            set
            {
                // The third argument (isCheckEquals: true) is passed to the base SetProperty.
                SetProperty(ref _videoVolume, value, true);
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(VideoVolume):
                    if (SelectWidget == null)
                    {
                        return;
                    }
                    // The volume is written into the typed metadata, which is then assigned back
                    // to the widget's Metadata.
                    var metadata = SelectWidget.GetMetadata<VideoMediaData>();
                    if (metadata == null)
                    {
                        return;
                    }
                    metadata.Volume = VideoVolume;
                    SelectWidget.Metadata = metadata;
                    break;
                case nameof(SelectWidget):
                case nameof(SelectWidgetContainer):
                case nameof(IsDurationVisible):
                case nameof(IsDurationEnabled):
                    // Selection and duration-visibility notifications return without saving.
                    return;
                default:
                    break;
            }
            SaveWidgetData();
        }

        public ICommand ReplaceBtnCommand { get; set; }

        //替换素材，跳转到素材窗口
        public void OnReplaceBtnCommand(object obj)
        {
            if (SelectWidget == null)
            {
                return;
            }

            // Opens the replace window for the selected widget as a modal dialog; the call returns
            // only after the window closes.
            var window = new ReplaceWindow(MediaTypeEnum.VIDEO, SelectWidget);
            window.ShowDialog();
        }

        protected override void OnSetWidgetData(WidgetData widgetData)
        {
            if (widgetData == null)
            {
                return;
            }
            // Detached while VideoVolume is loaded, so the load does not rewrite metadata or
            // trigger a save.
            PropertyChanged -= ModelPropertyChanged;

            var metadata = widgetData.GetMetadata<VideoMediaData>();

            // Falls back to 100 when metadata?.Volume is null, e.g. when the widget has no video
            // metadata.
            VideoVolume = metadata?.Volume ?? 100;

            PropertyChanged += ModelPropertyChanged;
        }
    }
}
