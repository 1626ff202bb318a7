/*
 * Serves as the base panel for stream media widgets, holding the widget's SteamMediaData and its
 * Url. OnSetWidgetData titles the panel from ZOrder, loads the metadata in InitViewData and
 * attaches ModelPropertyChanged to both the widget and its model data. A Url change from the model
 * is mirrored and triggers a program check, and a widget Duration change reaches the stream
 * preview; every notification from either source is saved. Setting Url writes the value into the
 * metadata's model data.
 */
using System.ComponentModel;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Program.ViewModel.RightProperty.StreamMedia;

    /// <summary>
    /// 流媒体视图
    /// </summary>
    public class StreamMediaPropertyViewModel : WidgetPropertyBaseViewModel
    {
        #region 私有字段

        private string _url = "";
        private SteamMediaData _steamMediaData;
        
        #endregion
        
        #region 公共属性
        

        /// <summary>
        /// 流媒体视图项
        /// </summary>
        public SteamMediaData SteamMediaData
        {
            get => _steamMediaData;
            set => SetProperty(ref _steamMediaData, value);
        }

        /// <summary>
        /// url
        /// </summary>
        public string Url
        {
            set
            {
                SetProperty(ref _url, value);
                // With no selected widget, only the field changes.
                if(SelectWidget == null) return;
                if (SelectWidget!.Metadata is SteamMediaData)
                {
                    var data = (SteamMediaData)SelectWidget.Metadata!;
                    if(data == null) return;
                    // IsLoadingInfo is set to false while the URL is written and set to true
                    // afterwards, whatever it held before.
                    data.IsLoadingInfo = false;
                    data.ModelData.Url = Url ?? "";
                    data.IsLoadingInfo = true;
                }
            }
            get => _url;
        }
        
        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public StreamMediaPropertyViewModel()
        {
        }
        
        #endregion
        
        protected override void OnSetWidgetData(WidgetData? value)
        {
            if (value == null)
            {
                return;
            }
            // The widget handler is detached while InitViewData runs and reattached afterwards.
            // Removing first also prevents a double subscription when the same widget is selected
            // again.
            value.PropertyChanged -= ModelPropertyChanged;
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_StreamMedia"), value.ZOrder);
            InitViewData();
            value.PropertyChanged += ModelPropertyChanged;
        }

        
        
        #region 视图更新
        
        /// <summary>
        /// 初始化视图
        /// </summary>
        private void InitViewData()
        {
            // Detaches from the outgoing model data before the selection check, so it is released
            // even when the new widget has no metadata.
            if (_steamMediaData != null) _steamMediaData.ModelData.PropertyChanged -= ModelPropertyChanged;
            if (SelectWidget == null || SelectWidget.Metadata == null) return;
            var data = SelectWidget.Metadata as SteamMediaData;
            if (data != null)
            {
                SteamMediaData = data;
            }
            else
            {
                // Untyped metadata is deserialized from its ToString text and stored back on the
                // widget; a null result keeps the previous SteamMediaData.
                var temp = iJsonConvert.DeserializeObject<SteamMediaData>(SelectWidget.Metadata.ToString());
                if( temp!=null){
                    SteamMediaData = temp;
                    SelectWidget.Metadata = temp;
                }
            }
            SteamMediaData.ModelData.PropertyChanged -= ModelPropertyChanged;
            SteamMediaData.ModelData.PropertyChanged += ModelPropertyChanged;

            var steamClipData = SelectWidget?.Metadata as SteamMediaData;
            Url = steamClipData != null ? steamClipData.ModelData.Url : "";
        }
        /// <summary>
        /// 媒体数据  属性变化事件
        /// </summary>
        private void ModelPropertyChanged(object? sender, PropertyChangedEventArgs e){
            var programCheck = false;
            // Url notifications come from the model data item, and Duration notifications come
            // from the widget itself.
            switch (e.PropertyName)
            {
                case "Url":
                    // Assigning Url writes the same value back into the model item.
                    Url = ((SteamMediaData.SteamMediaItem)sender!).Url;
                    programCheck = true;
                    break;
                // Matches the "Duration" notification from WidgetData.
                case "Duration":
                    ((StreamMediaWidgetPreview)PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()))
                        ?.SetWidgetDuration(SelectWidget.Duration);
                    break;
                default: break;
            }
            // Every notification is saved. ProgramCheckAction runs afterwards, and only for a Url
            // change.
            SaveWidgetData();
            if (programCheck)
            {
                ProgramCheckAction?.Invoke();
            }
        }

        #endregion
    }
