/*
 * Handles the stream media panel for JT widgets: the constructor sets IsJt, and OnSetWidgetData
 * replaces the base version. It titles the panel from ZOrder and loads SteamMediaData from the
 * widget metadata. Unlike the base, it does not subscribe to the widget's own PropertyChanged, so
 * only model-data changes are handled, through this class's ModelPropertyChanged.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Program.ViewModel.RightProperty.StreamMedia;

    /// <summary>
    /// JT文件播放  视图模型
    /// </summary>
    public class JtStreamMediaPropertyViewModel : StreamMediaPropertyViewModel
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public JtStreamMediaPropertyViewModel()
        {
            IsJt =  true;
        }
        
        protected override void OnSetWidgetData(Core.Program.Model.Data.WidgetData value)
        {
            if (value == null)
            {
                return;
            }

            // The title number is the widget's ZOrder, not a position counted among widgets.
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_StreamMedia"), value.ZOrder);
            initValue();
        }
        
        /// <summary>
        /// 初始化数据
        /// </summary>
        private void initValue()
        {
            // Without a selected widget or metadata, the previous SteamMediaData and its
            // subscription are left untouched.
            if (SelectWidget == null || SelectWidget.Metadata == null) return;

            if (SteamMediaData?.ModelData != null)
            {
                // Detaches from the outgoing model data before it is replaced, so edits to an old
                // widget no longer save through this view model.
                SteamMediaData.ModelData.PropertyChanged -= ModelPropertyChanged;
            }
            var data = SelectWidget.Metadata as SteamMediaData;
            if (data != null)
            {
                SteamMediaData = data;
            }
            else
            {
                // Metadata that is not yet typed is deserialized from its ToString text and stored
                // back, so later reads get the typed object. If deserialization returns null, the
                // previous SteamMediaData is kept.
                var temp = iJsonConvert.DeserializeObject<SteamMediaData>(SelectWidget.Metadata.ToString());
                if(temp!=null){
                    SteamMediaData = temp;
                    SelectWidget.Metadata = temp;
                }
            }
            SteamMediaData.ModelData.PropertyChanged -= ModelPropertyChanged;
            SteamMediaData.ModelData.PropertyChanged += ModelPropertyChanged;
            
            var steamClipData = SelectWidget?.Metadata as SteamMediaData;
            // The Url setter also writes the value back into the metadata's model data.
            Url = steamClipData != null ? steamClipData.ModelData.Url : "";
        }
        
        /// <summary>
        /// 媒体数据  属性变化事件
        /// </summary>
        private void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every model change is saved. A Url change also mirrors the new value into Url, when
            // the sender is a SteamMediaItem, and then invokes ProgramCheckAction after the save.
            var programCheck = false;
            if (e.PropertyName == "Url")
            {
                if (sender is SteamMediaData.SteamMediaItem steamMediaItem)
                {
                    Url = steamMediaItem.Url;
                }
                programCheck = true;
            }
            SaveWidgetData();
            if (programCheck)
            {
                ProgramCheckAction?.Invoke();
            }
        }
    }
