/*
 * Holds a list of pictures together with how they are played. It carries a guid, an image type,
 * scroll and twinkle settings, a switching type, a table row count, an office data type and the
 * PictureItem collection. Every setter goes through SetProperty. The scroll and twinkle settings
 * start with their own defaults, so a list built in code, or read from JSON lacking those keys,
 * still has them.
 */
using System;
using Brireria.Base.Uitls.Models;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Models.JsonModel
{
    public class PictureList:ViewModelBase
    {
        private string _guid;
        private int _imageType;

        public PictureList()
        {
            _pictureList = new ObservableCollection<PictureItem>();
        }
        /// <summary>
        /// 图片guid
        /// </summary>
        [JsonProperty("guid")]
        public string Guid
        {
            set { SetProperty(ref this._guid, value); }
            get => _guid;
        }

        /// <summary>
        /// ImageType, FixedRows and OfficeType carry no JsonProperty attribute, so their C# names
        /// are used as the JSON keys.
        /// </summary>
        public int ImageType
        {
            set { SetProperty(ref this._imageType, value); }
            get => _imageType;
        }

        /// <summary>
        /// The scroll default is speed 3 with an upward marquee, and the twinkle default further
        /// down is off at speed 0. JSON that carries either key replaces the whole default object.
        /// </summary>
        private Core.Program.Models.JsonModel.RichText.ScrollAttributes _scrollAttributes = new Core.Program.Models.JsonModel.RichText.ScrollAttributes()
        {
            Effect = new ScrollEffect { Speed = 3, MoveType = MoveType.MARQUEE_UP }
        };
        [JsonProperty("scrollAttributes")]
        public Core.Program.Models.JsonModel.RichText.ScrollAttributes ScrollAttributes
        {
            get => _scrollAttributes;
            set
            {
                SetProperty(ref this._scrollAttributes, value);
            }
        }

        private Core.Program.Models.JsonModel.RichText.TwinkleAttributes _twinkleAttributes = new Core.Program.Models.JsonModel.RichText.TwinkleAttributes()
        {
            Enable = false, Speed = 0
        };
        [JsonProperty("twinkleAttributes")]
        public Core.Program.Models.JsonModel.RichText.TwinkleAttributes TwinkleAttributes
        {
            get => _twinkleAttributes;
            set
            {
                SetProperty(ref this._twinkleAttributes, value);
            }
        }

        private SwitchingType _type;
        /// <summary>
        /// 播放方式
        /// </summary>
        [JsonProperty("type")]
        public SwitchingType Type
        {
            set => SetProperty(ref this._type, value);
            get => _type;
        }

        private int _fixedRows;
        /// <summary>
        /// 对应表格行数
        /// </summary>
        public int FixedRows
        {
            set => SetProperty(ref this._fixedRows, value);
            get => _fixedRows;
        }

        private OfficeDataType _Officetype;
        /// <summary>
        /// 表格类型
        /// </summary>
        public OfficeDataType OfficeType
        {
            set => SetProperty(ref this._Officetype, value);
            get => _Officetype;
        }


        /// <summary>
        /// PictureListSource maps to "pictureList" and starts empty from the constructor. A JSON
        /// null replaces it with null.
        /// </summary>
        private ObservableCollection<PictureItem> _pictureList;
        /// <summary>
        /// 播放内容列表
        /// </summary>
        [JsonProperty("pictureList")]
        public ObservableCollection<PictureItem> PictureListSource
        {
            set => SetProperty(ref this._pictureList, value);
            get => _pictureList;
        }


    }
}
