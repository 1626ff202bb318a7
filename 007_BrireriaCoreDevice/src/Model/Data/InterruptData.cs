/*
 * Holds the editable settings of an interrupt playback as a bindable view model and keeps two
 * representations in step. The three mode flags drive SpotsType, and the pause flag drives
 * NormalProgramStatus. It does this by listening to its own PropertyChanged event, so a flag
 * change reported there, including one made inside InitData, rewrites the matching enum at once.
 * InitData fills the object from defaults or from another instance and brackets the work with
 * isLoading. ConfirmedInfos is a plain field outside change notification.
 */
using Brireria.Base.Uitls.Models;
using System;

namespace Brireria.Core.Device.Model.Data
{
    public class InterruptData : ViewModelBase
    {
        private string _senceBackgroundColor;
        private long _playTime;
        private long _delayTime;
        private long _starTime;
        private SpotsType _spotsType;
        private NormalProgramStatus _normalProgramStatus;
        private bool _isPauseNomalSolution;
        private bool _isImmediateMode;
        private bool _isDelayMode;
        private bool _IsTimingMode;

        /// <summary>
        /// Created in the constructor and never touched by InitData, so whatever a caller stores in
        /// it survives reloads.
        /// </summary>
        public ConfirmedInfos confirmedInfos;

        /// <summary>
        /// Starts true, so the object counts as loading until InitData has run to its end; each
        /// reload sets it back to true first.
        /// </summary>
        private bool isLoading = true;
        public InterruptData()
        {
            confirmedInfos = new ConfirmedInfos();
            // Subscribing before any property is set lets the flag-to-enum mapping apply during
            // InitData as well.
            PropertyChanged += InterruptData_PropertyChanged;
        }


        private void InterruptData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsImmediateMode) :
                case nameof(IsDelayMode) :
                case nameof(IsTimingMode):
                    {
                        // Flags are checked in fixed priority: Immediate, then Delay, then Timing.
                        // If several are true the first wins, and if none is, SpotsType keeps its
                        // last value. Setting flags one at a time can pass through such states:
                        // turning Immediate off while Timing is still on briefly gives TIMING, and
                        // then switching Delay on gives DELAYED.
                        if (IsImmediateMode)
                        {
                            SpotsType = SpotsType.IMMEDIATELY;
                        }
                        else if (IsDelayMode)
                        {
                            SpotsType = SpotsType.DELAYED;
                        }
                        else if (IsTimingMode)
                        {
                            SpotsType = SpotsType.TIMING;
                        }
                    }
                    break;
                case nameof(IsPauseNomalSolution):
                    {
                        // A true pause flag maps to PAUSE; false always maps to NORMAL.
                        if (IsPauseNomalSolution)
                        {
                            NormalProgramStatus = NormalProgramStatus.PAUSE;
                        }
                        else
                        {
                            NormalProgramStatus = NormalProgramStatus.NORMAL;
                        }
                    }
                    break;
                case nameof(SenceBackgroundColor):
                case nameof(PlayTime):
                case nameof(StarTime):
                case nameof(DelayTime):
                case nameof(SpotsType):
                case nameof(NormalProgramStatus):
                    {
                        if (isLoading)
                        {
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Null loads the defaults. An instance has its values copied onto this one and is itself
        /// only read.
        /// </summary>
        public void InitData(InterruptData interruptData = null)
        {
            isLoading = true;

            if (interruptData == null)
            {
                SenceBackgroundColor = "#00000000";
                // 600 seconds, ten minutes, for both the play length and the delay length.
                PlayTime = 600;
                DelayTime = 600;
                var now = DateTime.Now;
                now = now.AddMinutes(30);
                // StarTime is the time of day 30 minutes from now, in seconds after midnight. At
                // 10:00:00 it is 37800; at 23:50 it wraps to 00:20, giving 1200.
                StarTime = Convert.ToInt64(now.TimeOfDay.TotalSeconds);
                IsImmediateMode = true;
                IsDelayMode = false;
                IsTimingMode = false;
                // Set explicitly after the flags, although the flag handler has already picked
                // IMMEDIATELY from IsImmediateMode.
                SpotsType = SpotsType.IMMEDIATELY;
                NormalProgramStatus = NormalProgramStatus.NORMAL;
            }
            else
            {
                SenceBackgroundColor = interruptData.SenceBackgroundColor;
                PlayTime = interruptData.PlayTime;
                DelayTime = interruptData.DelayTime;
                var now = DateTime.Now;
                now = now.AddMinutes(30);
                // The source's StarTime is not copied; the start is recomputed from the current
                // clock, as in the default branch.
                StarTime = Convert.ToInt64(now.TimeOfDay.TotalSeconds);
                // SpotsType is copied first and the flags are derived from it. A value outside the
                // three known cases leaves the flags as they were.
                SpotsType = interruptData.SpotsType;
                if (SpotsType == SpotsType.IMMEDIATELY)
                {
                    IsImmediateMode = true;
                    IsDelayMode = false;
                    IsTimingMode = false;
                }
                else if (SpotsType == SpotsType.DELAYED)
                {
                    IsImmediateMode = false;
                    IsDelayMode = true;
                    IsTimingMode = false;
                }
                else if (SpotsType == SpotsType.TIMING)
                {
                    IsImmediateMode = false;
                    IsDelayMode = false;
                    IsTimingMode = true;
                }

                NormalProgramStatus = interruptData.NormalProgramStatus;
                if (NormalProgramStatus == NormalProgramStatus.PAUSE)
                {
                    IsPauseNomalSolution = true;
                }
                else
                {
                    IsPauseNomalSolution = false;
                }
            }


            // Cleared only after every property has been assigned.
            isLoading = false;

        }

        /// <summary>
        /// 场景背景色
        /// </summary>
        public string SenceBackgroundColor {
            get { return _senceBackgroundColor; }
            set { SetProperty(ref _senceBackgroundColor, value); }
        }
        /// <summary>
        /// 播放时长(单位:秒)
        /// </summary>
        public long PlayTime {
            get { return _playTime; }
            set { SetProperty(ref _playTime, value); }
        }
        /// <summary>
        /// 延时时长（单位:秒）
        /// </summary>
        public long DelayTime {
            get { return _delayTime; }
            set { SetProperty(ref _delayTime, value); }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public long StarTime {
            get { return _starTime; }
            set { SetProperty(ref _starTime, value); }
        }
        /// <summary>
        /// 插播方式（0:立即插入 1:延时插入 2:定时插入）
        /// </summary>
        public SpotsType SpotsType {
            get { return _spotsType; }
            set { SetProperty(ref _spotsType, value); }
        }
        /// <summary>
        /// 播放流程状态(0:暂停 1:正常)
        /// </summary>
        public NormalProgramStatus NormalProgramStatus {
            get { return _normalProgramStatus; }
            set { SetProperty(ref _normalProgramStatus, value); }
        }

        public bool IsPauseNomalSolution {
            get { return _isPauseNomalSolution; }
            set { SetProperty(ref _isPauseNomalSolution, value); }
        }


        public bool IsImmediateMode {
            get { return _isImmediateMode; }
            set { SetProperty(ref _isImmediateMode, value); }
        }


        public bool IsDelayMode {
            get { return _isDelayMode; }
            set { SetProperty(ref _isDelayMode, value); }
        }


        public bool IsTimingMode {
            get { return _IsTimingMode; }
            set { SetProperty(ref _IsTimingMode, value); }
        }
    }




    public class ConfirmedInfos
    {
        public string identifier;
        public string planListUrl;
        public string name;
    }
}
