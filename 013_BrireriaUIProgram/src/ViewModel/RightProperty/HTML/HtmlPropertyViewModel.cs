/*
 * Edits an HTML widget's properties and its refresh period. The period is shown in minutes but
 * stored in the widget's HtmlMediaInfo metadata in milliseconds. OnSetWidgetData strips CRLF pairs
 * from the data source, loads the metadata into a typed object and derives the minute value. It
 * then attaches two handlers: one on the widget, which pushes duration to the preview and saves,
 * and one on this view model, which converts a changed period back to milliseconds.
 */
using System.ComponentModel;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel.HtmlMedia;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;

namespace Brireria.UI.Program.ViewModel.RightProperty.HTML
{
    public class HtmlPropertyViewModel : WidgetPropertyBaseViewModel
    {
        #region Properties
        private HtmlMediaInfo _htmlMediaInfo;
        public HtmlMediaInfo HtmlMediaInfoData
        {
            get => _htmlMediaInfo;
            set
            {
                SetProperty(ref _htmlMediaInfo, value);
            }
        }

        /// <summary>
        /// The default of 10 minutes stays when the widget has no metadata, because InitViewData
        /// then returns before setting it.
        /// </summary>
        private long _refreshPeriod = 10;
        public long RefreshPeriod
        {
            get => _refreshPeriod;
            set
            {
                SetProperty(ref _refreshPeriod, value);
            }
        }


        #endregion Properties

        protected override void OnSetWidgetData(WidgetData value)
        {
            if (value == null) return;
            if (SelectWidget.DataSource.Contains("\r\n"))
            {
                SelectWidget.DataSource = SelectWidget.DataSource.Replace("\r\n", "");
            }
            // Both handlers are detached while InitViewData runs, so setting RefreshPeriod during
            // loading does not write back and save. Removing them first also avoids adding them
            // twice.
            value.PropertyChanged -= WidgetModel_PropertyChanged;
            PropertyChanged -= ModelPropertyChanged;
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Html"), value.ZOrder);
            InitViewData();
            value.PropertyChanged += WidgetModel_PropertyChanged;
            PropertyChanged += ModelPropertyChanged;
        }

        /// <summary>
        /// 初始化视图数据
        /// </summary>
        private void InitViewData()
        {
            if (null == this.SelectWidget) return;
            if (null == this.SelectWidget.Metadata)
            {
                return;
            }
            InitHtmlMediaInfo();

            // Converts milliseconds to whole minutes by integer division. For example, 300000
            // gives 5, while 30000 gives 0 and is raised to the minimum of 1.
            var refreshPeriod = HtmlMediaInfoData.RefreshPeriod / 60 / 1000;
            RefreshPeriod = refreshPeriod > 0 ? refreshPeriod : 1;
        }

        /// <summary>
        /// 初始化素材metadata数据
        /// </summary>
        private void InitHtmlMediaInfo()
        {
            // Metadata may already be the typed object, or something whose text is JSON. After
            // deserializing, the typed result, or an empty HtmlMediaInfo if it is null, is stored
            // back so later loads take the first branch.
            if (this.SelectWidget.Metadata is HtmlMediaInfo htmlMediaInfo)
            {
                HtmlMediaInfoData = htmlMediaInfo;
                return;
            }
            var htmlMediaInfoData =
                iJsonConvert.DeserializeObject<HtmlMediaInfo>(SelectWidget.Metadata.ToString());
            HtmlMediaInfoData = htmlMediaInfoData ?? new HtmlMediaInfo();
            SelectWidget.Metadata = HtmlMediaInfoData;
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (SelectWidget == null)
                {
                    return;
                }
                switch (e.PropertyName)
                {
                    case nameof(RefreshPeriod):
                        // Converts minutes back to milliseconds, so 5 becomes 300000.
                        HtmlMediaInfoData.RefreshPeriod = ((int)RefreshPeriod) * 60 * 1000;
                        SaveWidgetData();
                        break;
                }

            }
            catch (System.Exception e1)
            {
                NLogHelper.LogError("Html ModelPropertyChanged", e1);
            }
        }
        private void WidgetModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // 获取当前预览控件
            HtmlWidgetPreview previewWidget = null;
            if (SelectWidget != null)
            {
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is HtmlWidgetPreview
                    htmlWidgetPreview)
                {
                    previewWidget = htmlWidgetPreview;
                }
            }

            if (SelectWidget == null) return;
            bool programCheckStatusChanged = false;
            switch (e.PropertyName)
            {
                // The key must match the name the widget raises for its
                // duration.
                case nameof(WidgetData.Duration):
                    //特俗时间处理
                    previewWidget?.SetWidgetDuration(SelectWidget.Duration);
                    break;
                case nameof(WidgetData.DataSource):
                    programCheckStatusChanged = true;
                    break;
            }
            SaveWidgetData();
            // The program check runs only after a DataSource change, and only after the save.
            if (programCheckStatusChanged)
            {
                ProgramCheckAction?.Invoke();
            }
        }
    }
}
