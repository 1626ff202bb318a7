/*
 * Hands out one shared DebugTools instance, creating it on first use and creating a new one
 * whenever the current instance's dispatcher has started or finished shutting down.
 */
using System.Windows;

using Brireria.UI.Toolsmenu.View;
using System.Windows.Threading;

namespace Brireria.UI.Toolsmenu
{
    public class DebugToolsSingleton
    {
        private static DebugTools _instance;
        private static readonly object _lock = new object();

        // 私有构造函数，防止外部实例化
        private DebugToolsSingleton() { }

        public static DebugTools Instance
        {
            get
            {
                // 检查实例是否已失效（调度器已关闭）
                if (_instance == null || _instance.Dispatcher.HasShutdownStarted || _instance.Dispatcher.HasShutdownFinished)
                {
                    lock (_lock)
                    {
                        // 双重检查锁定模式：确保线程安全
                        if (_instance == null || _instance.Dispatcher.HasShutdownStarted || _instance.Dispatcher.HasShutdownFinished)
                        {
                            // The new instance is built on the calling thread, so its Dispatcher
                            // belongs to whichever thread first reads Instance after the old one
                            // is invalidated.
                            _instance = new DebugTools();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
