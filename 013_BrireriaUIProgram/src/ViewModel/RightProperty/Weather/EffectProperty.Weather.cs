/*
 * Holds JSON data for a weather widget's scroll effect ("effects") and the "isShowInOneLine" flag,
 * with no logic beyond plain storage.
 */
using Newtonsoft.Json;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.UI.Program.ViewModel.RightProperty.Weather
{
    public class EffectProperty
    {
        private ScrollEffect _effects;
        private bool _isShowInOneLine;

        [JsonProperty("effects")]
        public ScrollEffect Effects
        {
            get { return _effects; }
            set
            {
                _effects = value;
            }
        }

        [JsonProperty("isShowInOneLine")]
        public bool IsShowInOneLine
        {
            get { return _isShowInOneLine; }
            set
            {
                _isShowInOneLine = value;
            }
        }
    }
}
