/*
 * Serves as the base property view model for Office widgets. It holds the OfficeData taken from
 * the selected widget's metadata, the animation type choices and the per-page duration.
 * OnSetWidgetData loads these values and subscribes to the widget's PropertyChanged. Through that
 * subscription, a Duration change updates the preview and saves with duration recalculation, and
 * any other change performs a plain save. The view model's own PropertyChanged is routed to the
 * virtual OnPropertyChanged, which writes the selected animation type back into OfficeData.
 * Subclasses extend OnSetWidgetData, OnPropertyChanged and OfficeDataOnPropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Brireria.Base.Uitls;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Program.ViewModel.RightProperty.Office;

    /// <summary>
    /// Office 节目属性视图
    /// </summary>
    public class OfficePropertyControlViewModel: WidgetPropertyBaseViewModel
    {
        #region 私有字段

        /// <summary>
        /// 动画类型
        /// </summary>
        private ObservableCollection<MemberValue> _animationTypeList;
        /// <summary>
        /// 动画类型
        /// </summary>
        private MemberValue _selectedAnimationType;
        /// <summary>
        ///  是否允许编辑最慢动画 
        /// </summary>
        private bool _isMaxAnimationEnabled;
        /// <summary>
        /// 最慢页面动画
        /// </summary>
        private long _maxAnimation;
        /// <summary>
        /// office节目数据
        /// </summary>
        private OfficeData? _officeData;
        /// <summary>
        /// 文件是否存在
        /// </summary>
        private bool _isFileExist;
        

        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public OfficePropertyControlViewModel()
        {
            // The choices come from MemberValue's animation type list. The field is assigned
            // directly as well, so it is set once the constructor finishes.
            AnimationTypeList = new ObservableCollection<MemberValue>( new MemberValue().GetAnimationTypeList());
            _animationTypeList = AnimationTypeList;
            // Routes every change notification of this view model, including subclass properties,
            // into the virtual OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
        }
        #endregion
        #region 公共属性

        /// <summary>
        /// 动画类型
        /// </summary>
        public ObservableCollection<MemberValue> AnimationTypeList
        {
            get => _animationTypeList;
            set => SetProperty(ref _animationTypeList, value);
        }

        /// <summary>
        /// 动画类型
        /// </summary>
        public MemberValue SelectedAnimationType
        {
            get => _selectedAnimationType;
            set
            {
                SetProperty(ref _selectedAnimationType, value);
                // A null selection leaves IsMaxAnimationEnabled unchanged. AnimationType1 disables
                // editing of the maximum animation, and any other type enables it. This is
                // re-evaluated on every set, even if the value is unchanged.
                if (value != null)
                {
                    if (value.ResourceKey == "AnimationType1")
                    {
                        IsMaxAnimationEnabled = false;
                    }
                    else
                    {
                        IsMaxAnimationEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        ///  是否允许编辑最慢动画 
        /// </summary>
        public bool IsMaxAnimationEnabled
        {
            get => _isMaxAnimationEnabled;
            set => SetProperty(ref _isMaxAnimationEnabled, value);
        }
        /// <summary>
        /// 最慢页面动画
        /// </summary>
        public long MaxAnimation
        {
            get => _maxAnimation;
            set => SetProperty(ref _maxAnimation, value);
        }
        /// <summary>
        /// Office节目数据
        /// </summary>
        public OfficeData? OfficeData
        {
            get => _officeData;
            set => SetProperty(ref _officeData, value);
        }
        /// <summary>
        /// 文件是否存在
        /// </summary>
        public bool IsFileExist
        {
            get => _isFileExist;
            set => SetProperty(ref _isFileExist, value);
        }

        #endregion

        #region 虚方法
        /// <summary>
        /// 选中的节目改变事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">参数</param>
        protected virtual void SelectWidgetPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a DocumentWidgetPreview takes part. With another kind of preview, or none,
            // every widget change falls through to a plain save.
            var oldPreview = PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString());
            var programCheckAction = false;
            if (oldPreview is DocumentWidgetPreview documentWidgetPreview)
            {
                if (e.PropertyName == "Duration")
                {
                    // MaxAnimation falls back to 1000 when there is no OfficeData, and the preview
                    // receives 0 when no widget is selected.
                    MaxAnimation = OfficeData?.OnePageDuration ?? 1000;
                    documentWidgetPreview.SetWidgetDuration(SelectWidget == null ? 0 : SelectWidget.Duration);
                    programCheckAction = true;
                }
            }
            // A Duration change saves with duration recalculation; every other widget property
            // change saves normally.
            if (programCheckAction)
            {
                SaveWidgetDataWithDurationRecalculate();
            }
            else
            {
                SaveWidgetData();
            }
        }
        
        /// <summary>
        /// 设置选中对象
        /// </summary>
        protected override void OnSetWidgetData(WidgetData? value)
        {
            if (value == null)
            {
                return;
            }
            // OfficeData can be null here, and the later steps allow for it.
            OfficeData = value.GetMetadata<OfficeData>();
            // If no entry matches the stored InAnimationType, the selection becomes null, which
            // leaves IsMaxAnimationEnabled as it was.
            SelectedAnimationType = AnimationTypeList.FirstOrDefault(x => x.Mvalue == OfficeData?.InAnimationType)!;
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            // Removing before adding keeps one subscription when the same widget is selected
            // again.
            value.PropertyChanged += SelectWidgetPropertyChanged;
            // Without a container, an empty collection is passed, so the index is 1.
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Office"), GetOfficeIndex(SelectWidgetContainer?.Contents.Widgets??new ObservableCollection<WidgetData>(), value));
            IsFileExist = FileHelper.IsExistFile(value.OriginalDataSource);
            // Without OfficeData, the widget's own Duration is used.
            MaxAnimation = OfficeData != null ? OfficeData.OnePageDuration : value.Duration ;
            if (OfficeData != null)
            {
                OfficeData.PropertyChanged -= OfficeDataOnPropertyChanged;
                OfficeData.PropertyChanged += OfficeDataOnPropertyChanged;
            }
        }

        /// <summary>
        /// Empty hook. Subclasses can react to OfficeData changes by overriding it; it is
        /// subscribed in OnSetWidgetData.
        /// </summary>
        protected virtual void OfficeDataOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
                
        }

        /// <summary>
        /// 获取常规节目位置
        /// </summary>
        /// <param name="contentsWidgets">所有节目</param>
        /// <param name="value">当前节目</param>
        /// <returns>节目位置</returns>
        private int GetOfficeIndex(ObservableCollection<WidgetData> contentsWidgets, WidgetData value)
        {
            // Counts 1-based among widgets of the same Type only. For example, with [Office A,
            // Video, Office B, Office C] and C as value, A raises the index to 2, Video is
            // skipped, B raises it to 3, and C returns 3. If value is absent, the result is the
            // same-type count plus 1.
            var index = 1;
            foreach (var widgetData in contentsWidgets)
            {
                if (widgetData.Type != value.Type) continue;
                if (widgetData.Uuid == value.Uuid) return index;
                index++;
            }

            return index;
        }

        /// <summary>
        /// 属性变化事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">参数</param>
        protected virtual void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedAnimationType":
                    if (OfficeData != null)
                    {
                        // A cleared selection stores 0.
                        OfficeData.InAnimationType = SelectedAnimationType?.Mvalue ?? 0;
                    }
                    break;
               
            }
        }

        #endregion
      
    }
