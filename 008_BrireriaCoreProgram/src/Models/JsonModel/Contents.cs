/*
 * Holds one content block of a program as a JSON-bound model. It carries two observable
 * collections, one of widgets and one of widget containers, plus a stacking order, a duration
 * type, an integer id and a Guid. Only the two collections are assigned through SetProperty.
 * ZOrder, DuritionType, Id and Uuid write their fields directly.
 */
using System;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class Contents : ViewModelBase
    {
        /// <summary>
        /// The constructor starts both collections empty, so code reading a freshly built instance
        /// can enumerate or add to them without a null check. A JSON null for "widgets" or
        /// "widgetContainer" still replaces them with null.
        /// </summary>
        public Contents()
        {
            _widgetContainer = new ObservableCollection<WidgetContainerData>();
            _widgets = new ObservableCollection<WidgetData>();
        }
        private ObservableCollection<WidgetData> _widgets;
        /// <summary>
        /// Widget集合
        /// </summary>
         [JsonProperty("widgets")]
        public ObservableCollection<WidgetData> Widgets
        { 
            set
            {
                SetProperty(ref this._widgets, value);
            }
            get
            {
                return this._widgets;
            }       
        }

        private ObservableCollection<WidgetContainerData> _widgetContainer;
         [JsonProperty("widgetContainer")]
        /// <summary>
        /// Widget件集合
        /// </summary>
        public ObservableCollection<WidgetContainerData> WidgetContainer
        {
            set
            {
                SetProperty(ref this._widgetContainer, value);
            }
            get
            {
                return this._widgetContainer;
            }
                
        }

        private int _zorder;
        /// <summary>
        /// 窗口层级
        /// </summary>
        [JsonProperty("zOrder")]
        public int ZOrder
        {
            get => _zorder;
            set => _zorder = value;
        }

        /// <summary>
        /// DuritionType carries no JsonProperty attribute, so Json.NET reads and writes it under
        /// its C# name "DuritionType".
        /// </summary>
        private int _duritionType;
        /// <summary>
        /// 播放窗口的播放时长类型
        /// </summary>
        public int DuritionType
        {
            get => _duritionType;
            set => _duritionType = value;
        }

        private int _id;
        [JsonProperty("id")]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

		private Guid _uuid;

		[JsonProperty("uuid")]
		public Guid Uuid
		{
			get => _uuid;
			set => _uuid = value;
		}

	}
}
