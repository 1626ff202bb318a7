/*
 * Shows how to drive a TaskProcessor. Build TaskProcessorOptions, create the processor in a using
 * declaration, and subscribe to its events before Start. Then Enqueue delegates with a priority
 * and await StopAsync(waitForCompletion: true) before the using disposes it. The namespace also
 * declares ServiceDescriptor and its own IServiceProvider interface.
 */
namespace Brireria.Base.Utils.Concurrency.Examples
{
    /// <summary>
    /// TaskProcessor 使用示例
    /// </summary>
    public static class TaskProcessorExample
    {
        /// <summary>
        /// 基础用法 + 事件演示
        /// </summary>
        public static async Task BasicUsage()
        {
            // With a capacity of 1000, the three tasks queued below stay far under the bound.
            var options = new TaskProcessorOptions
            {
                WorkerCount = 4,
                BoundedCapacity = 1000,
                DropNewestWhenFull = false
            };

            using var processor = new TaskProcessor(options, "DemoProcessor");

            // 订阅事件
            processor.TaskCompleted += (s, e) =>
                Console.WriteLine($"任务 {e.TaskId} 完成");

            // The handlers are attached before Start, so they are in place before any enqueued
            // task can run.
            processor.TaskFailed += (s, e) =>
                Console.WriteLine($"任务 {e.TaskId} 失败: {e.Exception.Message}");

            // 启动
            processor.Start();

            // 提交任务
            processor.Enqueue(async () =>
            {
                Console.WriteLine("执行普通任务...");
                await Task.Delay(100);
            });

            processor.Enqueue(async () =>
            {
                Console.WriteLine("执行高优先级任务...");
                await Task.Delay(50);
            }, TaskPriority.High);

            // 带状态的任务
            var taskId = processor.Enqueue(async (state) =>
            {
                // state is the string handed to Enqueue<T>. This task's Guid goes to TryCancel
                // next, and its bool result is not checked.
                Console.WriteLine($"执行带状态的任务，状态: {state}");
                await Task.Delay(100);
            }, "自定义状态", TaskPriority.Low);

            // 尝试取消队列中的任务
            processor.TryCancel(taskId);

            // 查看状态
            Console.WriteLine($"队列中任务数: {processor.QueuedCount}");
            Console.WriteLine($"运行中任务数: {processor.RunningCount}");

            // 优雅停止
            await processor.StopAsync(waitForCompletion: true);
        }

        /// <summary>
        /// 批量处理示例
        /// </summary>
        public static async Task BatchProcessing()
        {
            using var processor = new TaskProcessor(new TaskProcessorOptions
            {
                WorkerCount = Environment.ProcessorCount
            }, "BatchProcessor");

            var completedCount = 0;
            // Interlocked keeps the count exact when several workers raise the event at once;
            // WorkerCount here equals the processor count.
            processor.TaskCompleted += (s, e) => Interlocked.Increment(ref completedCount);

            processor.Start();

            // 批量提交 100 个任务
            for (int i = 0; i < 100; i++)
            {
                // A for loop shares one variable across iterations, so each lambda gets its own
                // copy; capturing i directly could make every task print 100.
                var index = i;
                // i % 3 == 0 marks i = 0, 3, …, 99 as High, giving 34 High and 66 Normal tasks.
                processor.Enqueue(async () =>
                {
                    await Task.Delay(10);
                    Console.WriteLine($"任务 {index} 完成");
                }, i % 3 == 0 ? TaskPriority.High : TaskPriority.Normal);
            }

            // 等待所有任务完成
            await processor.StopAsync(waitForCompletion: true);
            // completedCount is read only after StopAsync has been awaited with waitForCompletion
            // set to true.
            Console.WriteLine($"已完成 {completedCount} 个任务");
        }
    
        /// <summary>
        /// 并发安全测试
        /// </summary>
        public static async Task ConcurrencyTest()
        {
            Console.WriteLine("=== 并发测试开始 ===");

            // Two workers and a capacity of 10, so the five submitted tasks fit within the bound.
            using var processor = new TaskProcessor(new TaskProcessorOptions
            {
                WorkerCount = 2,
                BoundedCapacity = 10
            }, "ConcurrencyTest");

            // 订阅事件验证线程安全
            processor.TaskCompleted += (s, e) =>
                Console.WriteLine($"[EVENT] 任务 {e.TaskId:N} 完成");

            processor.Start();

            // 快速提交 5 个任务
            for (int i = 0; i < 5; i++)
            {
                var taskNum = i + 1;
                // i < 2 makes tasks 1 and 2 High and tasks 3 to 5 Normal.
                processor.Enqueue(async () =>
                {
                    Console.WriteLine($"[TASK {taskNum}] 开始执行");
                    await Task.Delay(500);
                    Console.WriteLine($"[TASK {taskNum}] 执行完成");
                }, i < 2 ? TaskPriority.High : TaskPriority.Normal);
            }

            Console.WriteLine("任务已提交，等待完成...");
            await processor.StopAsync(waitForCompletion: true);

            Console.WriteLine("=== 并发测试结束 ===");
        }
    }


    /// <summary>
    /// Pairs a service type with a factory that builds an instance from the provider.
    /// </summary>
    public class ServiceDescriptor
    {
        public Type ServiceType { get; set; }
        public Func<IServiceProvider, object> Factory { get; set; }
    }

    /// <summary>
    /// Inside this namespace, IServiceProvider resolves to this interface rather than
    /// System.IServiceProvider.
    /// </summary>
    public interface IServiceProvider
    {
        object GetService(Type serviceType);
    }
}
