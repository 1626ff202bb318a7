/*
 * Bindable view model for one input source: its name, resolution text, link state, selection and
 * enabled flags, custom resolution values and a list of preset resolutions with refresh rates.
 * Most bindable properties store their value through SetProperty. IsLinked also raises a
 * notification for SourceStateImage, which is computed from IsLinked on each read and is never
 * stored. SorResolutions describes one preset entry in that list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common;
using brireria.Core.Device.Control.VideoSource.Model;
using Brireria.Base.Uitls.Models;
namespace Brireria.UI.MonitorControl.Models
{
    public class InputSourceModel:ViewModelBase
    {
        /// <summary>
        /// 索引，读回输入源状态依赖此索引
        /// </summary>
        public int Index {  get; set; }

        private string _sourceName;
        /// <summary>
        /// 源名称
        /// </summary>
        public string SourceName 
        {
            get
            {
                return _sourceName;
            }
            set
            {
                SetProperty(ref _sourceName, value);
            }
        }
        /// <summary>
        /// 背景图片（连接上了没有）
        /// </summary>
        public ImageSource SourceStateImage 
        {
            get
            {
                // Picks one of two drawing images from the resource dictionary on every read: the
                // no-state image when IsLinked is false, and the linked image otherwise. Nothing
                // is cached.
                if (IsLinked == false)
                {
                    return ResourceDictionaryManager.GetResourceObj<ImageSource>("Control_SourceNoStateDrawingImage");
                }
                return ResourceDictionaryManager.GetResourceObj<ImageSource>("Control_SourceStateDrawingImage");
            }
        }
        private string _resolutionInfo;
        /// <summary>
        /// 分辨率信息
        /// </summary>
        public string ResolutionInfo
        {
            get
            {
                return _resolutionInfo;
            }
            set
            {
                SetProperty(ref _resolutionInfo, value);
            }
        }

        private bool _isLinked;
        /// <summary>
        /// 是否连接
        /// </summary>
        public bool IsLinked
        {
            get
            {
                return _isLinked;
            }
            set
            {
                SetProperty(ref _isLinked, value);
                // SourceStateImage has no setter or backing field, so bindings re-read it only
                // because of this extra notification after IsLinked is assigned.
                RaisePropertyChanged(nameof(SourceStateImage));
            }
        }

        /// <summary>
        /// 自定义宽度
        /// </summary>
        public int CustomWidth { get; set; }
        /// <summary>
        /// 自定义高度
        /// </summary>
        public int CustomHeight { get; set; }
        /// <summary>
        /// 自定义刷新率
        /// </summary>
        public double CustomRate { get; set; }
        /// <summary>
        /// 是否支持自定义分辨率
        /// </summary>
        public bool IsSupportCustomResolution { get; set; }
        /// <summary>
        /// VideoSourceInfo and the custom width, height, rate and support flag above are plain
        /// auto-properties, so assigning them raises no change notification.
        /// </summary>
        public VideoSourceInfo VideoSourceInfo { get; set; }

        private bool _isChecked;
        /// <summary>
        /// 是否已选中催存
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set 
            {
                SetProperty(ref _isSelected, value);
            }
        }


        /// <summary>
        /// Starts true, so a newly created source counts as enabled until something sets it false.
        /// </summary>
        private bool _isEnabled=true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }




        private bool _isInside;
        /// <summary>
        /// 是否为内部源模式
        /// </summary>
        public bool IsInside
        {
            get
            {
                return _isInside;
            }
            set
            {
                SetProperty(ref _isInside, value);
            }
        }

        /// <summary>
        /// 该输入源内部源可用与缓存的预设分辨率列表
        /// </summary>
        public List<SorResolutions> SorResolutionsList { get; set; } = new List<SorResolutions>();
    }

    /// <summary>
    /// 该类型在构造内部源的UIPanelInputState时变量index会记录该类型的位置
    /// </summary>
    public class SorResolutions
    {
        /// <summary>
        /// A new entry has zero width and height, an empty ResolutionStr and an empty RefreshRates
        /// list, so it matches no frame rate until rates are added.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public string ResolutionStr {  get; set; }=string.Empty;

        public List<int> RefreshRates { get; set; } = new List<int>();
    }
}
