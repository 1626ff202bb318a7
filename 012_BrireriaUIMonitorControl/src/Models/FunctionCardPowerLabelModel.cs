/*
 * Holds the names shown for one multi-function card and for its eight power routes. The card name
 * and each route name notify bindings through SetProperty, and every name starts as an empty
 * string rather than null.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 多功能卡电源标签：一张多功能卡（按连接序号、端口序号定位）及其 8 路电源的名称
    /// </summary>
    public class FunctionCardPowerLabelModel : ViewModelBase
    {
        /// <summary>
        /// ConnectIndex and PortIndex are plain auto-properties with no change notification, so a
        /// bound view does not refresh if they change after binding.
        /// </summary>
        public int ConnectIndex { get; set; }

        public int PortIndex { get; set; }

        private string _functionCardName = string.Empty;
        public string FunctionCardName
        {
            get { return _functionCardName; }
            set { SetProperty(ref _functionCardName, value); }
        }

        /// <summary>
        /// The routes are eight separate properties, Route1Name to Route8Name, not a collection.
        /// Code that reads or fills them must name each one, and a ninth route would need a new
        /// property.
        /// </summary>
        private string _route1Name = string.Empty;
        public string Route1Name
        {
            get { return _route1Name; }
            set { SetProperty(ref _route1Name, value); }
        }

        private string _route2Name = string.Empty;
        public string Route2Name
        {
            get { return _route2Name; }
            set { SetProperty(ref _route2Name, value); }
        }

        private string _route3Name = string.Empty;
        public string Route3Name
        {
            get { return _route3Name; }
            set { SetProperty(ref _route3Name, value); }
        }

        private string _route4Name = string.Empty;
        public string Route4Name
        {
            get { return _route4Name; }
            set { SetProperty(ref _route4Name, value); }
        }

        private string _route5Name = string.Empty;
        public string Route5Name
        {
            get { return _route5Name; }
            set { SetProperty(ref _route5Name, value); }
        }

        private string _route6Name = string.Empty;
        public string Route6Name
        {
            get { return _route6Name; }
            set { SetProperty(ref _route6Name, value); }
        }

        private string _route7Name = string.Empty;
        public string Route7Name
        {
            get { return _route7Name; }
            set { SetProperty(ref _route7Name, value); }
        }

        private string _route8Name = string.Empty;
        public string Route8Name
        {
            get { return _route8Name; }
            set { SetProperty(ref _route8Name, value); }
        }
    }
}
