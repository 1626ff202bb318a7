/*
 * Describes an exit animation as a type code and a duration, both starting at zero and set through
 * SetProperty. With no JsonProperty attribute, the lowercase names "type" and "duration" are used
 * as the JSON keys as they stand.
 */
using System;
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class CopyOfoutAnimation : ViewModelBase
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


        /// <summary>
        /// The defaults are written to the backing fields, not through the setters.
        /// </summary>
        public CopyOfoutAnimation()
        {
            this._type = 0;
            this._duration = 0;
        }
    }
}
