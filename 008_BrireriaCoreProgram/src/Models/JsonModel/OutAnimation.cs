/*
 * Exit animation settings, a type code and a duration, both starting at zero and set through
 * SetProperty. The lowercase names have no JsonProperty attribute, so "type" and "duration" are
 * the JSON keys. Unlike InAnimation, the duration defaults to 0 and no change callback exists.
 */
using System;
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class OutAnimation :ViewModelBase
    {
        private int _type;
        /// <summary>
        /// 动画类型:0--淡入淡出
        /// </summary>
        public int type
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
        public long duration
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

      
        public OutAnimation() 
        {
            this._type = 0;
            this._duration = 0;
        }
    }  
}
