/*
 * Entry animation settings, a type code and a duration, that also tell an outside listener when
 * either value changes. The constructor sets the duration to 1000 and subscribes the object to its
 * own PropertyChanged event. The handler forwards only Type and Duration changes to the optional
 * PropertyChangedAction delegate, which JsonIgnore keeps out of the JSON. The finalizer detaches
 * that handler and clears the delegate.
 */
using System;
using System.ComponentModel;
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class InAnimation:ViewModelBase
    {
        private int _type;
        /// <summary>
        /// 动画类型:0--淡入淡出
        /// </summary>
        [JsonProperty("type")]
        public int Type
        {
            set
            {
                SetProperty(ref this._type, value);
            }
            get
            {
                return _type;
            }
               
        }

        private long _duration;
        /// <summary>
        /// 动画持续时间
        /// </summary>
        [JsonProperty("duration")]
        public long Duration
        {
            set
            {
                SetProperty(ref this._duration, value);
               
            }
            get
            {
                return _duration;
            }
               
        }

        /// <summary>
        /// PropertyChangedAction is a public field, so assigning it replaces whatever callback was
        /// there before.
        /// </summary>
        [JsonIgnore]
        public Action PropertyChangedAction;
        public InAnimation()
        {
            this._type = 0;
            this._duration = 1000;            
            this.PropertyChanged += InAnimation_PropertyChanged;
        }

        private void InAnimation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name test relies on SetProperty reporting the public property names. Renaming
            // Type or Duration would therefore stop the callback without any error.
            if (e.PropertyName == "Type" || e.PropertyName == "Duration")
            {
                this.PropertyChangedAction?.Invoke();
            }
           
        }

        ~InAnimation()
        {
            this.PropertyChanged -= InAnimation_PropertyChanged;
            if (PropertyChangedAction != null)
            { 
                this.PropertyChangedAction = null;
            }
        }
    }
}
