/*
 * Describes one abnormal item of a program: the page, media and error it concerns, plus display
 * texts and a state. Each property with a backing field calls RaisePropertyChanged on every
 * assignment, even when the value is unchanged, so bound views refresh. Sn, ErrorCode, PageId and
 * MediaId are plain auto-properties and raise no notification.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 节目异常信息
    /// </summary>
    public class ProgramAbnormalMode : ViewModelBase
    {
        /// <summary>
        /// Unlike PageName and the other backed properties below, changes here are not announced,
        /// so a view bound to it keeps the value it read earlier.
        /// </summary>
        public string Sn { get; set; }

        public int ErrorCode { get; set; }
        private string _pageName = string.Empty;
        public string PageName
        {
            get => _pageName;
            set
            {
                _pageName = value; RaisePropertyChanged(nameof(PageName));
            }
        }

        public string PageId { get; set; } = string.Empty;

        private int _number;
        public int Number 
        { 
            get => _number;
            set
            {
                _number = value;
                RaisePropertyChanged(nameof(Number));
            }
        }

        public string MediaId { get; set; } = string.Empty;

        private string _abnormalStr = string.Empty;
        public string AbnormalTypeStr
        {
            get => _abnormalStr;
            set
            {
                _abnormalStr = value;
                RaisePropertyChanged(nameof(AbnormalTypeStr));
            }
        }
        /// <summary>
        /// State is a raw integer; this class gives its values no meaning and does no range check.
        /// </summary>
        private int _state;
        public int State
        {
            get => _state;
            set
            {
                _state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        private string _abnormalDetailStr = string.Empty;
        public string AbnormalDetailStr
        {
            get => _abnormalDetailStr;
            set
            {
                _abnormalDetailStr = value;
                RaisePropertyChanged(nameof(AbnormalDetailStr));
            }
        }

        private MediaTypeEnum _mediaType;

        public MediaTypeEnum MediaType
        {
            get => _mediaType;
            set
            {
                _mediaType = value;
                RaisePropertyChanged(nameof(MediaType));
            }
        }
    }
}
