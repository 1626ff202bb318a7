/*
 * Snapshot of an input source's resolution, frame rate, custom size and zoom state, fixed at
 * construction. It tells whether a later set of the same values differs.
 */
namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 记录旧的输入源配置信息，来检查是否修改了输入源。
    /// </summary>
    public class OldInputSourceConfig
    {
        private readonly string _selectResolution;
        private readonly string _frameRate;
        private readonly int _customWidth;
        private readonly int _customHeight;
        private readonly bool _zoomState;

        public OldInputSourceConfig(string selectResolution, string frameRate, int customWidth, int customHeight, bool zoomState)
        {
            _selectResolution = selectResolution;
            _frameRate = frameRate;
            _customWidth = customWidth;
            _customHeight = customHeight;
            _zoomState = zoomState;
        }

        /// <summary>
        /// A differing resolution or frame-rate string returns true at once. Custom width and
        /// height are compared only when the stored resolution equals InputSourceBase.Customerstr,
        /// and zoom state is compared last. Example: same resolution and rate, not the custom
        /// marker, widths 1920 versus 1280 and same zoom gives false.
        /// </summary>
        public bool IsConfigChanged(string selectResolution, string frameRate, int customWidth, int customHeight, bool zoomState)
        {
            if (_selectResolution != selectResolution ||
                _frameRate != frameRate)
            { 
                return true;
            }
            else
            {
                if (_selectResolution == InputSourceBase.Customerstr)
                {
                    if (_customWidth != customWidth ||
                        _customHeight != customHeight)
                    {
                        return true;
                    }
                }
            }
            if (_zoomState != zoomState)
            {
                return true;
            }
            return false;
        }
    }
}
