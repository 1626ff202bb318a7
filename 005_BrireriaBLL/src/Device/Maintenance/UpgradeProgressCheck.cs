/*
 * Serializes OTA upgrade-state queries through one background consumer owned by a lazily created
 * single instance. Callers enqueue a repository paired with a callback. The consumer loop, started
 * in the constructor, takes the tasks in insertion order and calls GetUpgradeState on each
 * repository, forwarding the result to that task's callback. Exceptions from a single task are
 * logged and the loop continues with the next one.
 */
using System.Collections.Concurrent;
using Brireria.Base.Log;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Device.Maintenance
{
    public class UpgradeProgressCheck
    {
        private static UpgradeProgressCheck? _upgradeProgressCheck;
        private static readonly object syncRoot = new object();

        public static UpgradeProgressCheck Instance
        {
            get
            {
                // Double-checked creation: the lock is taken only while no instance exists yet,
                // and ??= inside it prevents a second instance.
                if (_upgradeProgressCheck == null)
                {
                    lock (syncRoot)
                    {
                        _upgradeProgressCheck ??= new UpgradeProgressCheck();
                    }
                }

                return _upgradeProgressCheck;
            }
        }

        /// <summary>
        /// Created without a capacity bound, so adding never waits for the consumer.
        /// </summary>
        private readonly BlockingCollection<CheckUpgradeProgressTask> _requestQueue;
        #region  初始化

        private UpgradeProgressCheck()
        {
            _requestQueue = new();
            // The consumer runs on the thread pool for the lifetime of the instance.
            _ = Task.Run(OnUpgradeProgressCheck);
        }

        /// <summary>
        /// Disposes the queue if the instance is finalized.
        /// </summary>
        ~UpgradeProgressCheck()
        {
            _requestQueue?.Dispose();
        }

        #endregion

        #region  升级进度查询队列

        /// <summary>
        /// 添加升级进度查询任务
        /// </summary>
        /// <param name="iOtaUpgradeRespository"></param>
        /// <param name="upgradeCallback"></param>
        public void AddUpgradeProgressCheckTask(IOtaUpgradeRespository iOtaUpgradeRespository,Action<ResultData<OtaUpgradeState>> upgradeCallback)
        {
            // The TryAdd result is not checked.
            _requestQueue.TryAdd(new CheckUpgradeProgressTask(iOtaUpgradeRespository, upgradeCallback));
        }

        public void OnUpgradeProgressCheck()
        {
            try
            {
                // Blocks while the queue is empty and yields tasks in the order they were added.
                foreach (var data in _requestQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        // The consumer moves to the next task as soon as GetUpgradeState returns,
                        // and the callback receives the repository's result unchanged.
                        data.Repository.GetUpgradeState((upgradeCallback) =>
                        {
                            data.UpgradeCallback(upgradeCallback);
                        });
                    }
                    catch (OperationCanceledException e)
                    {
                        // Per-task catches keep one failing query from ending the loop.
                        NLogHelper.LogError("OperationCanceledException:", e);
                    }
                    catch (Exception e)
                    {
                        NLogHelper.LogError("Exception:", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only when the enumeration itself throws, for example after the queue is
                // disposed; the consumer then stops and later tasks are never processed.
                NLogHelper.LogError("GetUpgradeState", e);
            }
        }

        /// <summary>
        /// A struct, so each queued task is stored by value in the collection.
        /// </summary>
        struct CheckUpgradeProgressTask
        {
            /// <summary>
            /// 仓储
            /// </summary>
            public IOtaUpgradeRespository Repository{ get;  set; }
            public Action<ResultData<OtaUpgradeState>> UpgradeCallback { get; set; }

            public CheckUpgradeProgressTask(IOtaUpgradeRespository repository, Action<ResultData<OtaUpgradeState>> upgradeCallback)
            {
                Repository = repository;
                UpgradeCallback = upgradeCallback;
            }
        }
        #endregion

    }
}
