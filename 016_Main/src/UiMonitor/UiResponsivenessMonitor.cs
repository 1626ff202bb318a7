/*
 * Detects dispatcher stalls by running a timer on the dispatcher and measuring the wall-clock gap
 * between its ticks. A blocked UI thread delays the ticks, so a gap above the threshold is logged
 * and raised as UiFreezeDetected. The event carries the gap, the detection time, the expected
 * interval and a stack trace taken inside the tick handler. Start sets the reference time, Stop
 * halts the timer, and Dispose stops it and detaches the handler. UiFreezeEventArgs turns that
 * data into text.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using Brireria.Base.Log;

namespace Main.UiMonitor
{
    /// <summary>
    /// UI线程无响应检测器
    /// </summary>
    public class UiResponsivenessMonitor : IDisposable
    {
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// This holds the time of the previous tick, or of Start, and each gap is measured from it.
        /// </summary>
        private DateTime _lastTickTime;
        private readonly int _thresholdMs;
        private readonly int _checkIntervalMs;
        /// <summary>
        /// This flag is guarded by _lockObject, so repeated Start or Stop calls do nothing extra.
        /// </summary>
        private bool _isRunning;
        private readonly object _lockObject = new object();

        /// <summary>
        /// UI冻结事件
        /// </summary>
        public event EventHandler<UiFreezeEventArgs>? UiFreezeDetected;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="thresholdMs">检测阈值（如100ms）</param>
        /// <param name="checkIntervalMs">检测间隔（如50ms）</param>
        public UiResponsivenessMonitor(int thresholdMs = 100, int checkIntervalMs = 50)
        {
            _thresholdMs = thresholdMs;
            _checkIntervalMs = checkIntervalMs;
            // At Background priority a tick runs only after higher-priority dispatcher work has
            // finished, so a busy queue counts as a stall as well as a blocked thread.
            _timer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(checkIntervalMs)
            };
            _timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// 启动监控器
        /// </summary>
        public void Start()
        {
            lock (_lockObject)
            {
                if (!_isRunning)
                {
                    // The reference time is reset before the timer starts, so the time spent
                    // stopped is not reported as a freeze on the first tick.
                    _lastTickTime = DateTime.Now;
                    _timer.Start();
                    _isRunning = true;
                }
            }
        }

        /// <summary>
        /// 停止监控器
        /// </summary>
        public void Stop()
        {
            lock (_lockObject)
            {
                if (_isRunning)
                {
                    _timer.Stop();
                    _isRunning = false;
                }
            }
        }

        /// <summary>
        /// 定时器Tick事件处理
        /// </summary>
        private void OnTimerTick(object? sender, EventArgs e)
        {
            try
            {
                var now = DateTime.Now;
                // The gap includes the normal interval. With defaults of 100 and 50, a healthy gap
                // is about 50 ms. If the thread is blocked for 300 ms, the gap is about 350 ms,
                // which is over 100, so it is reported as 350 ms.
                var elapsed = (now - _lastTickTime).TotalMilliseconds;
                
                // 如果距离上次Tick的时间超过阈值，说明可能有UI卡顿
                if (elapsed > _thresholdMs)
                {
                    var eventArgs = new UiFreezeEventArgs
                    {
                        FreezeDuration = TimeSpan.FromMilliseconds(elapsed),
                        DetectionTime = now,
                        ExpectedInterval = TimeSpan.FromMilliseconds(_checkIntervalMs),
                        StackTrace = new StackTrace(true)
                    };
                    
                    NLogHelper.LogDebug(LogModuleType.MainFrame, $"[UI FREEZE] UI thread blocked for {elapsed:F2}ms at {now:HH:mm:ss.fff}");
                    NLogHelper.LogDebug(LogModuleType.MainFrame, $"[UI FREEZE META] threshold={_thresholdMs}ms interval={_checkIntervalMs}ms");
                    
                    UiFreezeDetected?.Invoke(this, eventArgs);
                }
                
                // The reference is moved forward on every tick, so each gap is judged only once.
                _lastTickTime = now;
            }
            catch (Exception ex)
            {
                // Exceptions, including any thrown by UiFreezeDetected handlers, are logged and
                // not rethrown to the dispatcher.
                NLogHelper.LogError(LogModuleType.MainFrame, "UI监控器异常", ex);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Stop();
            _timer.Tick -= OnTimerTick;
        }
    }

    /// <summary>
    /// UI冻结事件参数
    /// </summary>
    public class UiFreezeEventArgs : EventArgs
    {
        /// <summary>
        /// 冻结持续时间
        /// </summary>
        public TimeSpan FreezeDuration { get; set; }
        
        /// <summary>
        /// 检测时间
        /// </summary>
        public DateTime DetectionTime { get; set; }
        
        /// <summary>
        /// 期望的Tick间隔
        /// </summary>
        public TimeSpan ExpectedInterval { get; set; }
        
        /// <summary>
        /// 堆栈跟踪信息
        /// </summary>
        public StackTrace? StackTrace { get; set; }
        
        /// <summary>
        /// 获取详细的冻结信息
        /// </summary>
        public override string ToString()
        {
            return $"UI thread blocked for {FreezeDuration.TotalMilliseconds:F2}ms at {DetectionTime:HH:mm:ss.fff}\n {GetStackTraceString()}";
        }
        
        /// <summary>
        /// 获取堆栈跟踪字符串
        /// </summary>
        private string GetStackTraceString()
        {
            // This returns an empty string when no stack trace was set or it has no frames.
            if (StackTrace?.GetFrames() == null)
                return "";
                
            var result = new System.Text.StringBuilder();
            foreach (var frame in StackTrace.GetFrames())
            {
                var method = frame.GetMethod();
                var fileName = frame.GetFileName();
                var lineNumber = frame.GetFileLineNumber();
                // Without debug symbols the file name is empty and the line number is 0.
                result.AppendLine($"{method?.Name} in {fileName}:{lineNumber}");
            }
            return result.ToString();
        }
    }
}
