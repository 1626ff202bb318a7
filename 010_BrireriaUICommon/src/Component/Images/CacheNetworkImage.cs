/*
 * An Image control that loads a picture from a URL through a disk cache file. Setting ImageUrl
 * cancels the running load, shows the loading image and starts an attempt loop without awaiting
 * it. Each attempt reads the cache file first. It then tries, in order, the HttpsProtocol
 * download, a shared HttpClient that bypasses proxies, and a shared HttpClient with default proxy
 * handling, each writing to the same cache path. Up to four attempts run, with pauses of 2, 3 and
 * 5 seconds between them. The Dispatcher applies every change to Source, and a change is skipped
 * once that load's token is cancelled.
 */
using brireria.Core.Device.Protocol;
using Brireria.Base.Log;
using System;
using System.IO;
using System.Net.Cache;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brireria.UI.Common.Component.Images
{
    /// <summary>
    /// 带本地缓存的网络图片控件，首次下载后写入本地缓存，后续直接读本地缓存。
    /// 保证下载完成后控件能从磁盘加载到位图并显示。
    /// </summary>
    public class CacheNetworkImage : Image
    {
        public static readonly DependencyProperty LoadingImageSourceProperty = DependencyProperty.Register(
            "LoadingImageSource",
            typeof(ImageSource),
            typeof(CacheNetworkImage),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ErrorImageSourceProperty = DependencyProperty.Register(
            "ErrorImageSource",
            typeof(ImageSource),
            typeof(CacheNetworkImage),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register(
            "ImageUrl",
            typeof(string),
            typeof(CacheNetworkImage),
            new PropertyMetadata("", OnImageUrlChanged));

        /// <summary>
        /// Two lazily created clients are shared by every instance, so connections are pooled. This
        /// one sets UseProxy false, and the next keeps the handler's default proxy behaviour. Both
        /// time out after 10 seconds.
        /// </summary>
        private static readonly Lazy<HttpClient> DirectHttpClient = new Lazy<HttpClient>(() =>
        {
            var handler = new HttpClientHandler { UseProxy = false };
            return new HttpClient(handler, disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };
        });
        private static readonly Lazy<HttpClient> ProxyHttpClient = new Lazy<HttpClient>(() =>
        {
            var handler = new HttpClientHandler();
            return new HttpClient(handler, disposeHandler: true) { Timeout = TimeSpan.FromSeconds(10) };
        });

        /// <summary>
        /// Set true when a load starts, and false when a bitmap or the error image is shown.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
            "IsLoading",
            typeof(bool),
            typeof(CacheNetworkImage),
            new PropertyMetadata(false));

        /// <summary>
        /// Token source of the load in progress. StartLoad replaces it on each URL change, and the
        /// owning load clears it in its finally block.
        /// </summary>
        private CancellationTokenSource? _cts;

        public ImageSource LoadingImageSource
        {
            get => (ImageSource)GetValue(LoadingImageSourceProperty);
            set => SetValue(LoadingImageSourceProperty, value);
        }

        public ImageSource ErrorImageSource
        {
            get => (ImageSource)GetValue(ErrorImageSourceProperty);
            set => SetValue(ErrorImageSourceProperty, value);
        }

        public string ImageUrl
        {
            get => (string)GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Runs on each ImageUrl change, including a change to null or empty, and restarts loading.
        /// </summary>
        private static void OnImageUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CacheNetworkImage control)
            {
                control.StartLoad(e.NewValue as string);
            }
        }

        private void StartLoad(string? url)
        {
            // Exchange takes the old source and nulls the field in one step. When the old load
            // reaches its finally block, it sees that _cts is no longer its own and leaves it
            // alone.
            var previousCts = Interlocked.Exchange(ref _cts, null);
            if (previousCts != null)
            {
                // The old load's finally block may already have disposed this source, so
                // ObjectDisposedException is ignored.
                try { previousCts.Cancel(); } catch (ObjectDisposedException) { }
            }

            if (string.IsNullOrEmpty(url))
            {
                // No new load will take ownership of the superseded source, so it is disposed
                // here.
                previousCts?.Dispose();
                Source = ErrorImageSource;
                IsLoading = false;
                return;
            }

            Source = LoadingImageSource;
            IsLoading = true;
            var cts = new CancellationTokenSource();
            _cts = cts;
            // Not awaited. The superseded source travels with the new load, and the new load's
            // finally block disposes it.
            _ = LoadImageAsync(url, cts, previousCts);
        }

        private async Task LoadImageAsync(string url, CancellationTokenSource cts, CancellationTokenSource? supersededCts)
        {
            try
            {
                await LoadImageAsyncCore(url, cts.Token);
            }
            finally
            {
                supersededCts?.Dispose();
                // Clears the field only if no newer StartLoad has replaced it. Clearing a newer
                // source would leave the next URL change unable to cancel that load.
                if (ReferenceEquals(_cts, cts))
                    _cts = null;
                cts.Dispose();
            }
        }

        private async Task LoadImageAsyncCore(string url, CancellationToken token)
        {
            // Indexed by the attempt that just failed. Attempts 0 to 2 wait 2000, 3000 and 5000
            // ms; attempt 3 is last and never waits.
            int[] retryDelaysMs = { 2000, 3000, 5000 };
            var cachePath = Base.Utils.Helper.DownloadHelper.GetStableCacheDownloadPath(url);

            // attempt runs from 0 to 3, four tries in all.
            for (var attempt = 0; attempt <= 3; attempt++)
            {
                try
                {
                    // The chain stops at the first non-null bitmap. Each downloader checks the
                    // cache again before fetching.
                    var bitmap = TryLoadFromCache(cachePath);
                    if (bitmap == null)
                        bitmap = await TryDownloadWithHttpsProtocolAsync(url, cachePath, token);
                    if (bitmap == null)
                        bitmap = await TryDownloadWithHttpClientAsync(url, cachePath, DirectHttpClient, token);
                    if (bitmap == null)
                        bitmap = await TryDownloadWithHttpClientAsync(url, cachePath, ProxyHttpClient, token);
                    // Once cancelled, a newer load owns the UI, so this one stops without touching
                    // it.
                    if (token.IsCancellationRequested) break;

                    if (bitmap != null)
                    {
                        // LoadFromCache returns frozen bitmaps, which is what lets a bitmap
                        // decoded under Task.Run be shown on the UI thread.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // Checked again on the UI thread, because the URL can change between
                            // queuing this callback and running it.
                            if (token.IsCancellationRequested) return;
                            Source = bitmap;
                            IsLoading = false;
                            InvalidateVisual();
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else if (attempt < 3)
                    {
                        Base.Log.NLogHelper.LogInfo(LogModuleType.Common, $"CacheNetworkImage attempt {attempt + 1} failed, retrying in {retryDelaysMs[attempt]}ms: {url}");
                        // Only the first failure switches to the error image. For example, attempt
                        // 0 fails, so the error image shows and the loop waits 2000 ms; attempt 1
                        // fails and waits 3000 ms with no UI change; a later success replaces the
                        // error image.
                        if (attempt == 0)
                        {
                            await Dispatcher.InvokeAsync(() =>
                            {
                                if (token.IsCancellationRequested) return;
                                Source = ErrorImageSource;
                                IsLoading = false;
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                        // A cancel during the delay throws OperationCanceledException, which the
                        // catch below turns into leaving the loop.
                        await Task.Delay(retryDelaysMs[attempt], token);
                        continue;
                    }
                    else
                    {
                        // Reached only when attempt 3 returns no bitmap.
                        Base.Log.NLogHelper.LogError(LogModuleType.Common, $"CacheNetworkImage all 4 attempts failed: {url}");
                        await Dispatcher.InvokeAsync(() =>
                        {
                            if (token.IsCancellationRequested) return;
                            Source = ErrorImageSource;
                            IsLoading = false;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    // Reached after a success or after the final failure.
                    break;
                }
                catch (OperationCanceledException)
                {
                    // A cancellation from any await in the attempt ends the loop without changing
                    // the UI.
                    break;
                }
                catch (Exception e)
                {
                    if (token.IsCancellationRequested) return;
                    if (attempt < 3)
                    {
                        Base.Log.NLogHelper.LogInfo(LogModuleType.Common, $"CacheNetworkImage attempt {attempt + 1} exception, retrying in {retryDelaysMs[attempt]}ms: {url}");
                        if (attempt == 0)
                        {
                            await Dispatcher.InvokeAsync(() =>
                            {
                                if (token.IsCancellationRequested) return;
                                Source = ErrorImageSource;
                                IsLoading = false;
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                        // This delay has its own catch. An exception thrown inside this catch
                        // block would not reach the sibling OperationCanceledException catch and
                        // would escape the method.
                        try { await Task.Delay(retryDelaysMs[attempt], token); } catch (OperationCanceledException) { break; }
                        continue;
                    }
                    // Reached only when attempt 3 throws.
                    Base.Log.NLogHelper.LogError(LogModuleType.Common, "CacheNetworkImage LoadImageAsync error", e);
                    await Dispatcher.InvokeAsync(() =>
                    {
                        if (token.IsCancellationRequested) return;
                        Source = ErrorImageSource;
                        IsLoading = false;
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// 使用共享 HttpClient 下载到 cachePath，然后从本地加载并冻结返回。
        /// 使用连接池，避免每次 new HttpClient 导致 socket 耗尽和请求卡住。
        /// </summary>
        private static async Task<BitmapImage?> TryDownloadWithHttpClientAsync(string url, string cachePath, Lazy<HttpClient> clientLazy, CancellationToken token)
        {
            if (token.IsCancellationRequested) return null;
            // The body goes to a .tmp sibling file and is moved onto cachePath only after the copy
            // completes, so an unfinished download never sits at cachePath.
            var tempPath = cachePath + ".tmp";
            try
            {
                // Checks again, since the HttpsProtocol step or the other client may already have
                // filled the cache.
                var cached = TryLoadFromCache(cachePath);
                if (cached != null) return cached;

                // ResponseHeadersRead returns once the headers arrive, so the body streams
                // straight to the file instead of being buffered in memory.
                using (var response = await clientLazy.Value.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    // A non-success status counts as no image, so the caller moves on to the next
                    // route; nothing is logged.
                    if (!response.IsSuccessStatusCode) return null;
                    var dir = Path.GetDirectoryName(cachePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    await using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.Content.CopyToAsync(fs, token);
                    }
                    if (token.IsCancellationRequested) return null;
                    // Overwrites any file already at cachePath.
                    File.Move(tempPath, cachePath, true);
                    // Decoding and Freeze run on a thread-pool thread.
                    return await Task.Run(() => LoadFromCache(cachePath), token);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                TryDeleteCache(tempPath);
                throw;
            }
            catch (Exception e)
            {
                TryDeleteCache(tempPath);
                NLogHelper.LogError(LogModuleType.Common, "CacheNetworkImage TryDownloadWithHttpClientAsync error", e);
                return null;
            }
        }

        /// <summary>
        /// 若缓存文件存在且大小>0，尝试加载为 BitmapImage 并冻结返回；否则返回 null。
        /// 避免用 0 字节或损坏文件构建 BitmapImage 后 Freeze 抛错导致进程崩溃。
        /// </summary>
        private static BitmapImage? TryLoadFromCache(string cachePath)
        {
            try
            {
                if (!File.Exists(cachePath))
                    return null;
                var info = new FileInfo(cachePath);
                // A zero-byte file is deleted, so the next download writes it again.
                if (info.Length == 0)
                {
                    info.Delete();
                    return null;
                }
                return LoadFromCache(cachePath);
            }
            catch
            {
                // Catches failures from the existence check, the size check or the delete, since
                // LoadFromCache handles its own errors.
                try { File.Delete(cachePath); } catch { }
                return null;
            }
        }

        /// <summary>
        /// 从本地文件加载 BitmapImage 并冻结。无法解码时删除缓存文件并返回 null。
        /// 对 WebP 等 BitmapImage 不支持的格式，使用 ImageHelper 兜底解码。
        /// </summary>
        private static BitmapImage? LoadFromCache(string cachePath)
        {
            try
            {
                using (var fs = new FileStream(cachePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the file can close when the
                    // using block ends.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = fs;
                    bitmap.EndInit();
                    // Freezing lets the bitmap be used on a thread other than the one that built
                    // it, because callers run this under Task.Run.
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch (NotSupportedException)
            {
                // Handled the same way as COMException below: the file is retried with the WebP
                // decoder and deleted if that also fails.
                try
                {
                    return Base.Utils.Helper.ImageHelper.LoadWebPAsBitmapImage(cachePath);
                }
                catch
                {
                    TryDeleteCache(cachePath);
                    return null;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                try
                {
                    return Base.Utils.Helper.ImageHelper.LoadWebPAsBitmapImage(cachePath);
                }
                catch
                {
                    TryDeleteCache(cachePath);
                    return null;
                }
            }
            catch
            {
                // Any other failure deletes the file, so the next attempt downloads a fresh copy.
                TryDeleteCache(cachePath);
                return null;
            }
        }

        /// <summary>
        /// Best-effort delete that swallows all errors and ignores null or blank paths.
        /// </summary>
        private static void TryDeleteCache(string? cachePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(cachePath) && File.Exists(cachePath))
                    File.Delete(cachePath);
            }
            catch { }
        }

        /// <summary>
        /// Wraps the callback-based HttpsProtocol download in a task. Success yields the path the
        /// protocol reports, or cachePath when Data is null. Failure yields an empty string.
        /// </summary>
        private async Task<BitmapImage?> TryDownloadWithHttpsProtocolAsync(string url, string cachePath, CancellationToken token)
        {
            if (token.IsCancellationRequested) return null;
            try
            {
                var cached = TryLoadFromCache(cachePath);
                if (cached != null) return cached;

                // RunContinuationsAsynchronously keeps the code after the await from running
                // inline on the thread that invokes the download callback.
                var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The token is not passed to DownloadAsync, so cancelling only ends the wait by
                // moving the task to the canceled state.
                using (token.Register(() => tcs.TrySetCanceled(token)))
                {
                    HttpsProtocol.Instance.DownloadAsync<string>(
                        response =>
                        {
                            if (response.IsSuccess)
                                tcs.TrySetResult(response.Data ?? cachePath);
                            else
                                tcs.TrySetResult("");
                        },
                        url, null, cachePath, "",
                        (_, __) => { });

                    // A cancelled wait throws here, and the catch below rethrows it to the attempt
                    // loop.
                    var resultPath = await tcs.Task;
                    // An empty result means failure. A reported path whose file is missing is
                    // treated the same way.
                    if (string.IsNullOrEmpty(resultPath) || !File.Exists(resultPath)) return null;
                    if (token.IsCancellationRequested) return null;

                    // Loads from the path the protocol reported, which need not be cachePath.
                    return await Task.Run(() => LoadFromCache(resultPath), token);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Common, "CacheNetworkImage TryDownloadWithHttpsProtocolAsync error", e);
                return null;
            }
        }
    }
}
