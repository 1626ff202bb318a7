using System.Collections.Generic;
using System.Text;
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia
{
    /// <summary>
    /// One reading an environment or weather widget can show: its label (Name, or NewName when the
    /// user renamed it), its key in the display rule ("$t", "$WS", ...), the units it can be shown
    /// in and the chosen one.
    /// </summary>
    public class EnvironmentDataItem : ViewModelBase
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string NewName { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public List<string> UnitList { get; set; }

        public int UnitIndex { get; set; }

        public bool IsListUnit => UnitList != null && UnitList.Count > 1;

        /// <summary>
        /// The chosen unit.
        /// </summary>
        public string UnitStr => UnitList != null && UnitIndex >= 0 && UnitIndex < UnitList.Count ? UnitList[UnitIndex] : null;

        /// <summary>
        /// Correction added to a temperature reading.
        /// </summary>
        public double Compensation { get; set; }

        /// <summary>
        /// Decimal places shown ("1" one place).
        /// </summary>
        public string DisplayBit { get; set; }

        /// <summary>
        /// The display rule Regular of the environment and weather widgets: one "name:key" line per
        /// selected item (NewName when set).
        /// </summary>
        public static string BuildRegular(List<EnvironmentDataItem> lists)
        {
            StringBuilder str = new StringBuilder();
            foreach (var item in lists)
            {
                if (item.IsSelected)
                {
                    str.Append(string.IsNullOrWhiteSpace(item.NewName) ? item.Name : item.NewName);
                    str.Append(":");
                    str.Append(item.Key);
                    str.Append("\n");
                }
            }
            return str.ToString();
        }
    }

    /// <summary>
    /// How one reading is shown on the terminal: key, unit (index and text), correction, the names
    /// of its values (wind directions) and decimal places.
    /// </summary>
    public class RegularContentItem
    {
        public RegularContentItem(string Key, int UnitIdx, string UnitStr, double Compensation, List<string> dataVs = null, string displayBit = null)
        {
            this.Key = Key;
            this.Type = UnitIdx;
            this.Unit = UnitStr;
            this.Compensation = Compensation;
            this.DataVs = dataVs;
            this.DisplayBit = displayBit;
        }

        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Index of the unit among the units of the reading (for temperature 0 ℃, 1 ℉).
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("compensation")]
        public double Compensation { get; set; }

        [JsonProperty("dataVs", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> DataVs { get; set; }

        [JsonProperty("displayBit", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayBit { get; set; }
    }

    /// <summary>
    /// One column of the reading table: what it shows (0 separator, 1 label, 2 value, 3 unit, 4 value
    /// with unit), its alignment and its share of the width in percent.
    /// </summary>
    public class LayoutStyleItem
    {
        public LayoutStyleItem(int contentType, string horizontalAlignment, string verticalAlignment, int widthPercent)
        {
            ContentType = contentType;
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
            WidthPercent = widthPercent;
        }

        [JsonProperty("contentType")]
        public int ContentType { get; set; }

        [JsonProperty("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }

        [JsonProperty("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        [JsonProperty("widthPercent")]
        public int WidthPercent { get; set; }
    }
}
