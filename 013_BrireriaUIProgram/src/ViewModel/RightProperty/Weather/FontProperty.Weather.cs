/*
 * Holds JSON data for a weather widget's text styling: text color, font, shadow, stroke and letter
 * spacing. Each property maps to the camelCase JSON key in its attribute and stores values exactly
 * as given. There is no validation, so any int or color string round-trips unchanged.
 */
using Newtonsoft.Json;
using Brireria.Core.Program.Models.JsonModel.RichText;


namespace Brireria.UI.Program.ViewModel.RightProperty.Weather
{
    public class FontProperty
    {
        private string textColor;
        private CustomFont font;
        /// <summary>
        /// The shadow fields are separate values: an on/off flag, a radius, horizontal and vertical
        /// offsets (Dx, Dy) and a color string.
        /// </summary>
        private bool shadowEnable;
        private int shadowRadius;
        private int shadowDx;
        private int shadowDy;
        private string shadowColor;
        /// <summary>
        /// The stroke is described by a flag, a width and a color string, kept independently of the
        /// shadow.
        /// </summary>
        private bool _strokeEnable;
        private int _strokeWidth;
        /// <summary>
        /// Spacing between letters as an int; negative values are accepted, since nothing here
        /// checks the range.
        /// </summary>
        private int _letterSpacing;
        private string _strokeColor;


        /// <summary>
        /// The color is kept as a string; this class does not define or check its format.
        /// </summary>
        [JsonProperty("textColor")]
        public string TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
            }
        }

        /// <summary>
        /// A CustomFont object that can be null when the JSON has no "font" entry.
        /// </summary>
        [JsonProperty("font")]
        public CustomFont Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        [JsonProperty("shadowEnable")]
        public bool ShadowEnable
        {
            get
            {
                return shadowEnable;
            }
            set
            {
                shadowEnable = value;
            }
        }

        /// <summary>
        /// The radius and offsets are plain ints with no unit or range defined here.
        /// </summary>
        [JsonProperty("shadowRadius")]
        public int ShadowRadius
        {
            get
            {
                return shadowRadius;
            }
            set
            {
                shadowRadius = value;
            }
        }

        [JsonProperty("shadowDx")]
        public int ShadowDx
        {
            get
            {
                return shadowDx;
            }
            set
            {
                shadowDx = value;
            }
        }

        [JsonProperty("shadowDy")]
        public int ShadowDy
        {
            get
            {
                return shadowDy;
            }
            set
            {
                shadowDy = value;
            }
        }

        [JsonProperty("shadowColor")]
        public string ShadowColor
        {
            get
            {
                return shadowColor;
            }
            set
            {
                shadowColor = value;
            }
        }

        [JsonProperty("strokeEnable")]
        public bool StrokeEnable
        {
            get { return _strokeEnable; }
            set
            {
                _strokeEnable = value;
            }
        }

        [JsonProperty("strokeWidth")]
        public int StrokeWidth
        {
            get { return _strokeWidth; }
            set { _strokeWidth = value; }
        }

        [JsonProperty("strokeColor")]
        public string StrokeColor
        {
            get { return _strokeColor; }
            set { _strokeColor = value; }
        }

        [JsonProperty("letterSpacing")]
        public int LetterSpacing
        {
            get { return _letterSpacing; }
            set
            {
                _letterSpacing = value;
            }
        }
    }
}
