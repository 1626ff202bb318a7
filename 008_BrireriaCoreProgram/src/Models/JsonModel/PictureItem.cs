/*
 * One entry of a picture playlist: an id, the original and resolved source paths, an enabled flag,
 * a dwell time, and entry and exit animations, all bound to JSON keys. Only InAnimation is
 * assigned through SetProperty, and the other setters write their fields directly.
 */
using System;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.Models.JsonModel
{
    public class PictureItem:ViewModelBase
    {
        /// <summary>
        /// Each new item gets a type 0 entry animation lasting 1000, using the codes listed below.
        /// JSON carrying "inAnimation" replaces it, and OutAnimation stays null unless supplied.
        /// </summary>
        public PictureItem()
        { 
            //-1:无转场动画 0：渐隐渐显 1：上下移动 2：左右移动 3：任意移动 4：纵向擦除 5：横向擦除 6：交叉擦除 7：圆心展开 8：四边收缩
            this.InAnimation = new Animation() { Type = 0, Duration = 1000 };//默认渐隐
        }

        private int _id;
        [JsonProperty("id")]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        private string _originalDataSource;
        /// <summary>
        /// 播放路径名称
        /// </summary>
        [JsonProperty("originalDataSource")]
        public string OriginalDataSource
        {
            get => _originalDataSource;
            set => _originalDataSource = value;
        }
        private string _dataSource;
        /// <summary>
        /// 播放路径
        /// </summary>
        [JsonProperty("dataSource")]
        public string DataSource
        {
            get => _dataSource;
            set => _dataSource = value;
        }

        /// <summary>
        /// IsEnable maps to the JSON key "enable" and starts false, so an item whose JSON omits it
        /// reads as not enabled.
        /// </summary>
        private bool _isEnable;
        /// <summary>
        /// 是否启用
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnable
        {
            get => _isEnable;
            set => _isEnable = value;
        }

        private long _duration;
        /// <summary>
        /// 图片源停留时间
        /// </summary>
        [JsonProperty("duration")]
        public long Duration
        {
            get => _duration;
            set => _duration = value;
        }

        private Animation _inanimation;
        /// <summary>
        /// 动画入
        /// </summary>
        [JsonProperty("inAnimation")]
        public Animation InAnimation
        {
            set
            {
                SetProperty(ref this._inanimation, value);
            }
            get
            {
                return _inanimation;
            }
                
        }

        private Animation _outanimation;
        /// <summary>
        /// 动画出
        /// </summary>
        [JsonProperty("outAnimation")]

        public Animation OutAnimation
        {
            get => _outanimation;
            set => _outanimation = value;
        }
    }
}
