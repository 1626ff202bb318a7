/*
 * Holds one program's display state: name, thumbnail, duration, schedule, playing and selection
 * flags, and its abnormal entries. Every backed property calls RaisePropertyChanged on each
 * assignment, with no equality check. Assigning ProgramAbnormals also fills three single-item
 * slots from the first three entries, so a view can show up to three abnormalities without
 * indexing the collection.
 */
using System.Collections.ObjectModel;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.Models
{
    public class ProgramMode : ViewModelBase
    {
        /// <summary>
        /// StatusCode, identifier and Id are plain auto-properties and raise no change notification
        /// when reassigned.
        /// </summary>
        public int StatusCode { get; set; }

        private string _thumbnail;
        public string Thumbnail
        {
            get => _thumbnail;
            set
            {
                _thumbnail = value;
                RaisePropertyChanged(nameof(Thumbnail));
            }
        }

        public string identifier { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;
        private string _programName = string.Empty;

        public string ProgramName
        {
            get => _programName;
            set
            {
                _programName = value;
                RaisePropertyChanged(nameof(ProgramName));
            }
        }

        private bool _isSchedule;
        public bool IsSchedule
        {
            get => _isSchedule;
            set
            {
                _isSchedule = value;
                RaisePropertyChanged(nameof(IsSchedule));
            }
        }

        private long _duration;
        public long Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                RaisePropertyChanged(nameof(Duration));
            }
        }

        private bool _isPlaying = false;
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                _isPlaying = value;
                RaisePropertyChanged(nameof(IsPlaying));
            }
        }
        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private ObservableCollection<ProgramAbnormalMode> _programAbnormal = new ObservableCollection<ProgramAbnormalMode>();
        public ObservableCollection<ProgramAbnormalMode> ProgramAbnormals
        {
            get => _programAbnormal;
            set
            {
                // A null assignment is ignored, and the previous collection and the three slots
                // stay as they were.
                if (value == null)
                {
                    return;
                }
                _programAbnormal = value;
                // All three slots are cleared first so a shorter list leaves none stale; for
                // example, a list of two items sets FirstAbnormal and SecondAbnormal and leaves
                // ThirdAbnormal null.
                FirstAbnormal = null;
                SecondAbnormal = null;
                ThirdAbnormal = null;
                // The slots are filled only here, at assignment: later Add or Remove calls on the
                // same collection leave FirstAbnormal, SecondAbnormal and ThirdAbnormal as they
                // are, and only assigning a collection refreshes them.
                if (value.Count > 0)
                {
                    FirstAbnormal = value[0];
                }
                if (value.Count > 1)
                {
                    SecondAbnormal = value[1];
                }
                if (value.Count > 2)
                {
                    ThirdAbnormal = value[2];
                }
                RaisePropertyChanged(nameof(ProgramAbnormals));
            }
        }

        /// <summary>
        /// Null until ProgramAbnormals is assigned a non-empty collection; it can also be set
        /// directly, independent of the collection.
        /// </summary>
        private ProgramAbnormalMode? _firstAbnormal;
        public ProgramAbnormalMode? FirstAbnormal
        {
            get => _firstAbnormal;
            set
            {
                _firstAbnormal = value;
                RaisePropertyChanged(nameof(FirstAbnormal));
            }
        }

        private ProgramAbnormalMode? _secondAbnormal;
        public ProgramAbnormalMode? SecondAbnormal
        {
            get => _secondAbnormal;
            set
            {
                _secondAbnormal = value;
                RaisePropertyChanged(nameof(SecondAbnormal));
            }
        }

        private ProgramAbnormalMode? _thirdAbnormal;
        public ProgramAbnormalMode? ThirdAbnormal
        {
            get => _thirdAbnormal;
            set
            {
                _thirdAbnormal = value;
                RaisePropertyChanged(nameof(ThirdAbnormal));
            }
        }
    }
}
