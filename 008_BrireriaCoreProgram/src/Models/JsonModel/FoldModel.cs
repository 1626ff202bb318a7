/*
 * Models a folded-screen arrangement: a count, a source rectangle, fold and real dimensions, the
 * offset of the first screen, an orientation, a type string and a collection of layout items, all
 * bound to JSON keys. Every bound property except Uuid is assigned through SetProperty. The
 * constructor gives each instance a fresh Guid string as Uuid. Json.NET builds objects through
 * that constructor and overwrites Uuid only when the JSON carries "uuid". SourceRect, declared
 * alongside, holds the start point and size of the source area.
 */
using Brireria.Core.Program.Model.Data;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class FoldModel : ViewModelBase
    {
        public FoldModel()
        {
            //未设置时，会导致模板中的窗口都是这个FoldModelId，所以都变为了FatherSprite，导致窗口保存和恢复都错了。
            Uuid = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Enable starts true, so a model whose JSON omits "enable" stays enabled. Count and the
        /// sizes start at zero, and SourceRect, Orientation and WCtype stay null until JSON or code
        /// assigns them.
        /// </summary>
        private bool _enable = true;
        private int _count;
        private SourceRect _sourceRect;
        private int _foldWidth;
        private int _foldHeight;
        private int _realWidth;
        private int _realHeight;
        private int _firstOff;
        /// <summary>
        /// LayoutItems starts as an empty collection. A JSON null or a null assignment replaces it,
        /// so readers cannot assume it is non-null after loading.
        /// </summary>
        private ObservableCollection<LayoutBase> _layoutItems = new ObservableCollection<LayoutBase>();
        private string _orientation;
        private string _wctype;
        /// <summary>
        /// 唯一id（用于关联），添加布局后不能变。
        /// 关联是示例：1.换色后，新的PlayAreas 重新请求订阅topic abrouter/{newPlayAreaId}
        /// （此时，FoldView FatherSprite里还维护旧的topic ———— 接收旧Layer数据。此时换色后，FoldView需要通过上述新PlayAreas的id，判断这个Layer的数据还是给自己的，再动画设置custom.pos)。
        /// </summary>
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// IsNotInit is runtime state that JsonIgnore keeps out of the JSON. It starts false on
        /// every new instance, including deserialized ones.
        /// </summary>
        [JsonIgnore]
        public bool IsNotInit { get; set; } = false;

        /// <summary>
        /// 数量
        /// </summary>
        [JsonProperty("count")]
        public int Count
        {
            get => _count;
            set => SetProperty(ref this._count, value);
        }

        /// <summary>
        /// 源尺寸
        /// </summary>
        [JsonProperty("sourceRect")]
        public SourceRect SourceRect
        {
            get => _sourceRect;
            set => SetProperty(ref this._sourceRect, value);
        }

        /// <summary>
        /// 折屏宽度
        /// </summary>
        [JsonProperty("foldWidth")]
        public int FoldWidth
        {
            get => _foldWidth;
            set => SetProperty(ref this._foldWidth, value);
        }

        /// <summary>
        /// 折屏高度
        /// </summary>
        [JsonProperty("foldHeight")]
        public int FoldHeight
        {
            get => _foldHeight;
            set => SetProperty(ref this._foldHeight, value);
        }

        /// <summary>
        /// 真实宽
        /// </summary>
        [JsonProperty("realWidth")]
        public int RealWidth
        {
            get => _realWidth;
            set => SetProperty(ref this._realWidth, value);
        }

        /// <summary>
        /// 真实高度
        /// </summary>
        [JsonProperty("realHeight")]
        public int RealHeight
        {
            get => _realHeight;
            set => SetProperty(ref this._realHeight, value);
        }

        /// <summary>
        /// 第一屏开始位置
        /// </summary>
        [JsonProperty("firstOff")]
        public int FirstOff
        {
            get => _firstOff;
            set => SetProperty(ref this._firstOff, value);
        }
        /// <summary>
        /// 是否为窗口
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable
        {

            get => _enable;

            set => SetProperty(ref this._enable, value);
            
        }

        /// <summary>
        /// 方向
        /// </summary>
        [JsonProperty("orientation")]
        public string Orientation
        {
            get => _orientation;
            set => SetProperty(ref this._orientation, value);
        }

        /// <summary>
        /// 布局集合
        /// </summary>
        [JsonProperty("layoutItems")]
        public ObservableCollection<LayoutBase> LayoutItems
        {
            get => this._layoutItems;
            set => SetProperty(ref this._layoutItems,value) ;
        }
        /// <summary>
        /// 控件类型
        /// </summary>
        [JsonProperty("wctype")]
        public string WCtype
        {
            set => SetProperty(ref this._wctype, value);
            get => this._wctype;
        }
    }

    /// <summary>
    /// All four SourceRect values start at zero, and each one is set through SetProperty.
    /// </summary>
    [Serializable]
    public class SourceRect : ViewModelBase
    {
        public SourceRect() { }

        private int _startX;
        /// <summary>
        /// StartX
        /// </summary>
        [JsonProperty("startX")]
        public int StartX
        {
            get => _startX;
            set => SetProperty(ref this._startX, value);
        }

        private int _startY;
        /// <summary>
        /// StartY
        /// </summary>
        [JsonProperty("startY")]
        public int StartY
        {
            get => _startY;
            set => SetProperty(ref this._startY, value);
        }

        private int _width;
        /// <summary>
        /// Width
        /// </summary>
        [JsonProperty("width")]
        public int Width
        {
            get => _width;
            set => SetProperty(ref this._width, value);
        }

        private int _height;
        /// <summary>
        /// Height
        /// </summary>
        [JsonProperty("height")]
        public int Height
        {
            get => _height;
            set => SetProperty(ref this._height, value);
        }
    }
}
