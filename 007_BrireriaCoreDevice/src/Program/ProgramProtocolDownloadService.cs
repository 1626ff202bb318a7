/*
 * Fetches a program protocol from a device as a zip file and saves it to a local folder, reporting
 * only through callbacks. It subscribes to compress-status pushes over WebSocket, asks the device
 * to compress, and polls until a push reports completion or failure, with 30-second inactivity
 * timeouts. It then downloads the remote zip through a log repository and asks the device to
 * delete it. The push handler and the wait loop share captured local flags, and the subscription
 * is made before the compress request so early pushes are not missed. progressCallback receives a
 * stage and a percent, and requestCallback receives code 0 with the local path on success or an
 * error code otherwise.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device;
using brireria.Core.Device.Control.Publish;
using Brireria.Core.Device.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program;
using Brireria.Core.Device.Program.Model;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.TaskCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.Core.Device.Program
{
	/// <summary>
	/// 节目协议下载服务
	/// 处理节目协议的下载相关逻辑（参考请求文件下载流程）
	/// </summary>
	public class ProgramProtocolDownloadService
	{
		/// <summary>
		/// 下载节目协议（参考文件下载流程）
		/// </summary>
		/// <param name="deviceModel">设备Model</param>
		/// <param name="identifier">节目协议的Identifier</param>
		/// <param name="saveFolder">保存文件夹路径</param>
		/// <param name="cancelToken">取消令牌</param>
		/// <param name="progressCallback">进度回调</param>
		/// <param name="requestCallback">结果回调</param>
		/// <param name="wsSubscriptionTag">WebSocket订阅tag（用于接收压缩进度推送）</param>
		/// <param name="subscribeAction">WebSocket订阅回调（用于接收压缩进度推送）</param>
		/// <param name="unsubscribeAction">WebSocket取消订阅回调（用于取消压缩进度推送订阅）</param>
		public void DownloadProgramProtocol(DeviceModel deviceModel, string identifier, string saveFolder, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback, string wsSubscriptionTag = null, Action<string, MessageTopic, bool, WebSocketMessageRouter.MessageHandler, string> subscribeAction = null, Action<string, MessageTopic, string> unsubscribeAction = null)
		{
			// The work runs on the thread pool and this method returns at once, so the caller
			// learns the outcome only through requestCallback.
			Task.Run(async () =>
			{
				try
				{
					await DownloadProgramProtocolAsync(deviceModel, identifier, saveFolder, cancelToken, progressCallback, requestCallback, wsSubscriptionTag, subscribeAction, unsubscribeAction);
				}
				catch (Exception ex)
				{
					NLogHelper.LogError($"节目协议：下载任务异常，设备SN: {deviceModel?.Sn}，identifier: {identifier}", ex);
					// -1002 is the failure code this class uses whenever the device gives no code
					// of its own.
					requestCallback?.Invoke(ResultData<string>.Create(-1002, ex.Message));
				}
			});
		}

		/// <summary>
		/// 执行节目协议下载（参考文件下载流程）
		/// </summary>
		/// <param name="deviceModel">设备Model</param>
		/// <param name="identifier">节目协议的Identifier</param>
		/// <param name="saveFolder">保存文件夹路径</param>
		/// <param name="cancelToken">取消令牌</param>
		/// <param name="progressCallback">进度回调</param>
		/// <param name="requestCallback">结果回调</param>
		/// <param name="wsSubscriptionTag">WebSocket订阅tag</param>
		/// <param name="subscribeAction">WebSocket订阅回调</param>
		/// <param name="unsubscribeAction">WebSocket取消订阅回调</param>
		private async Task DownloadProgramProtocolAsync(DeviceModel deviceModel, string identifier, string saveFolder, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback, string wsSubscriptionTag, Action<string, MessageTopic, bool, WebSocketMessageRouter.MessageHandler, string> subscribeAction, Action<string, MessageTopic, string> unsubscribeAction)
		{
			NLogHelper.LogInfo($"节目协议：开始下载，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}，保存路径: {saveFolder ?? "未知"}");

			#region 准备变量
			// A null cancelToken throws here, before the try below, so the exception reaches the
			// catch in DownloadProgramProtocol.
			CancellationToken token = cancelToken.Token;

			// 基于设备型号创建对应类型的Repository
			IDeviceProgramRepository deviceProgramRepository = IDeviceProgramRepositoryFactory.Create(deviceModel);

			// Nothing has been subscribed or created yet, so returning without cleanup is enough.
			if (deviceProgramRepository == null)
			{
				NLogHelper.LogWarn($"节目协议：设备Repository创建失败，设备SN: {deviceModel?.Sn ?? "未知"}");
				requestCallback?.Invoke(ResultData<string>.Create(-1002));
				return;
			}

			// 变量声明（方便catch和finally中访问以执行清理）
			string zipPath = null; // 压缩包路径
			// Both values are declared outside the try so that catch can delete the remote zip and
			// finally can unsubscribe.
			string wsTag = null;   // WebSocket订阅标签
			#endregion

			try
			{
				#region 阶段1：先订阅WebSocket进度推送

				// 跟踪压缩状态
				bool compressCompleted = false;
				bool compressFailed = false;
				string compressError = null;
				// The handler lambda below writes these locals and the wait loop reads them. This
				// dictionary deduplicates compress percents: with the default limit of 1, each
				// value is reported once.
				Dictionary<int, int> progressReportCount = new Dictionary<int, int>();
				// Stays null until the first matching push arrives, and that choice decides which
				// timeout rule the wait loop applies.
				DateTime? lastStatusTime = null; // 记录最后收到状态的时间（用于超时检测）

				// 准备 WebSocket 订阅 tag（如果未提供则使用 identifier 构建）
				wsTag = string.IsNullOrWhiteSpace(wsSubscriptionTag) ? $"program_protocol_{identifier}" : wsSubscriptionTag;
				// If no tag is supplied, it is built from the identifier, so identifier "abc"
				// gives "program_protocol_abc". The same tag is passed later to unsubscribe.
				NLogHelper.LogDebug($"节目协议：生成WebSocket订阅tag，设备SN: {deviceModel?.Sn ?? "未知"}，tag: {wsTag ?? "未知"}");

				// 先订阅WebSocket（在调用接口之前就订阅，确保不会错过早期的状态推送）
				NLogHelper.LogInfo($"节目协议：阶段1-先订阅WebSocket进度推送，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");

				// 订阅 topic: program_compress_status（压缩状态推送）
				if (subscribeAction != null)
				{
					// The handler runs for each message on program_compress_status for this
					// device's Sn.
					subscribeAction(deviceModel.Sn, MessageTopic.program_compress_status, false, (topic, sn, data) =>
					{
						// After cancellation, messages are ignored, so neither the flags nor the
						// progress change any more.
						if (token.IsCancellationRequested)
						{
							return;
						}

						NLogHelper.LogDebug($"节目协议：收到WebSocket消息，设备SN: {deviceModel?.Sn ?? "未知"}，topic: {topic}，sn: {sn}，数据长度: {data.Length}");

						try
						{
							// 解析消息
							string jsonString = Encoding.UTF8.GetString(data.Span);
							// The payload is UTF-8 JSON in an envelope whose data carries
							// Identifier, Status and Progress. A parse error is caught below and
							// only logged, so that message is dropped.
							WSMessage<ProgramCompressStatus> status = JsonConvert.DeserializeObject<WSMessage<ProgramCompressStatus>>(jsonString);
							ProgramCompressStatus info = status?.data;

							if (status == null)
							{
								NLogHelper.LogWarn($"节目协议：WebSocket消息解析为null，设备SN: {deviceModel?.Sn ?? "未知"}，topic: {topic}");
								return;
							}

							if (info == null)
							{
								NLogHelper.LogWarn($"节目协议：WebSocket消息data为null，设备SN: {deviceModel?.Sn ?? "未知"}，topic: {topic}");
								return;
							}

							NLogHelper.LogDebug($"节目协议：WebSocket消息identifier检查，设备SN: {deviceModel?.Sn ?? "未知"}，消息identifier: {info.Identifier ?? "null"}，期望identifier: {identifier ?? "未知"}");

							// 检查identifier是否匹配
							if (IsCompressStatusForTask(identifier, info.Identifier))
							{
								// 更新最后状态时间
								lastStatusTime = DateTime.Now;
								// lastStatusTime was refreshed just above for every matching
								// message, whatever its status, so any push resets the 30-second
								// inactivity timer.
								NLogHelper.LogDebug($"节目协议：收到压缩进度推送，设备SN: {deviceModel?.Sn ?? "未知"}，Status: {info?.Status ?? CompressStatus.FAILED}，Progress: {info?.Progress ?? 0}%，identifier: {identifier ?? "未知"}");

								if (info.Status == CompressStatus.COMPRESSING)
								{
									// Compression fills the whole 0–100 range of the compress
									// stage. A push with Progress 42 reports (压缩, 42) the first
									// time 42 is seen, and repeats are dropped.
									int totalProgress = info.Progress; // 压缩进度，比例为整体进度的 100%

									// 更新压缩进度（比例为整体进度的 100%）
									if (CanReportProgress(totalProgress, progressReportCount))
									{
										NLogHelper.LogDebug($"节目协议：更新压缩进度，设备SN: {deviceModel?.Sn ?? "未知"}，整体进度: {totalProgress}%");
										progressCallback?.Invoke(CustomTaskStatus.压缩, totalProgress);
									}
								}
								else if (info.Status == CompressStatus.COMPLETED)
								{
									NLogHelper.LogInfo($"节目协议：压缩完成，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
									// Reports 100 directly, bypassing CanReportProgress, so 100
									// may be reported twice. The flag ends the wait loop on its
									// next one-second tick.
									progressCallback?.Invoke(CustomTaskStatus.压缩, 100);
									compressCompleted = true;
								}
								else if (info.Status == CompressStatus.FAILED)
								{
									NLogHelper.LogWarn($"节目协议：压缩失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
									// compressError is only written to the log. The caller still
									// receives a bare -1002.
									compressFailed = true;
									compressError = "压缩失败";
								}
							}
							else
							{
								NLogHelper.LogDebug($"节目协议：WebSocket消息identifier不匹配，设备SN: {deviceModel?.Sn ?? "未知"}，消息identifier: {info.Identifier ?? "null"}，期望identifier: {identifier ?? "未知"}，忽略此消息");
							}
						}
						catch (Exception ex)
						{
							NLogHelper.LogError($"节目协议：解析WebSocket消息失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}，topic: {topic}", ex);
						}
					}, wsTag);
					NLogHelper.LogInfo($"节目协议：已订阅WebSocket主题，设备SN: {deviceModel?.Sn ?? "未知"}，主题: program_compress_status，tag: {wsTag ?? "未知"}");
				}
				else
				{
					NLogHelper.LogWarn($"节目协议：WebSocket订阅回调未提供，无法接收压缩进度推送，设备SN: {deviceModel?.Sn ?? "未知"}");
				}

				// 记录订阅时间
				DateTime subscribeTime = DateTime.Now;

				#endregion

				#region 阶段2：调用压缩接口

				NLogHelper.LogInfo($"节目协议：阶段2-调用压缩接口，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");

				// TaskCompletionSource has no cancellation-token constructor, so the token is
				// stored only as AsyncState. The await below ends only when the callback sets a
				// result or an exception.
				var tcsCompress = new TaskCompletionSource<bool>(token);

				// 调用压缩接口
				deviceProgramRepository.CompressProgram(identifier, null, result =>
				{
					try
					{
						// A success without Data counts as failure. AbsolutePath is the remote zip
						// path, captured so that later stages and catch can delete it.
						if (result.IsSuccess && result.Data != null)
						{
							zipPath = result.Data.AbsolutePath;
							NLogHelper.LogInfo($"节目协议：压缩接口调用成功，设备SN: {deviceModel?.Sn ?? "未知"}，压缩包路径: {zipPath ?? "未知"}");
							tcsCompress.TrySetResult(true);
						}
						else
						{
							NLogHelper.LogWarn($"节目协议：压缩接口调用失败，设备SN: {deviceModel?.Sn ?? "未知"}，Code: {result?.Code}，Message: {result?.Message ?? "未知"}");
							// The device's own code and message are forwarded unchanged.
							requestCallback?.Invoke(ResultData<string>.Create(result.Code, result.Message));
							tcsCompress.TrySetResult(false);
						}
					}
					catch (Exception ex)
					{
						NLogHelper.LogError($"节目协议：压缩接口回调异常，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}", ex);
						requestCallback?.Invoke(ResultData<string>.Create(-1002, ex.Message));
						// The await below rethrows this exception. The outer catch then logs it,
						// deletes the zip if zipPath is set, and invokes requestCallback a second
						// time.
						tcsCompress.TrySetException(ex);
					}
				});

				// 等待压缩接口调用完成
				bool compressSuccess = await tcsCompress.Task;
				// The empty-path check also covers a successful response whose AbsolutePath is
				// empty. Nothing was created remotely in that case, so there is nothing to delete.
				// When the request itself failed, the failure callback was already invoked inside
				// the compress callback.
				if (!compressSuccess || string.IsNullOrEmpty(zipPath))
				{
					NLogHelper.LogWarn($"节目协议：压缩请求失败或路径为空，设备SN: {deviceModel?.Sn ?? "未知"}");
					// If the request succeeded, the path must have been empty. The compress
					// callback reported nothing in that case, so -1002 is reported here.
					if (compressSuccess)
					{
						requestCallback?.Invoke(ResultData<string>.Create(-1002));
					}
					// 压缩失败时不需要删除（因为还没有生成压缩包）
					return;
				}

				// 从压缩包路径中获取文件名
				string fileName = Path.GetFileName(zipPath);
				// Path.GetFileName returns an empty string when the path ends in a separator. The
				// fallback name uses a yyyyMMddHHmmss timestamp and the device Sn.
				if (string.IsNullOrEmpty(fileName))
				{
					fileName = $"节目协议_{DateTime.Now:yyyyMMddHHmmss}_{deviceModel.Sn}.zip";
					NLogHelper.LogDebug($"节目协议：压缩包路径中未提取到文件名，使用默认文件名，设备SN: {deviceModel?.Sn ?? "未知"}，文件名: {fileName ?? "未知"}");
				}
				else
				{
					NLogHelper.LogDebug($"节目协议：提取到文件名，设备SN: {deviceModel?.Sn ?? "未知"}，文件名: {fileName ?? "未知"}");
				}

				// 等待压缩完成（通过WebSocket推送来判断）
				NLogHelper.LogDebug($"节目协议：开始等待压缩完成，设备SN: {deviceModel?.Sn ?? "未知"}，如果{30}秒内无状态更新将判定为失败");
				// Polls once per second. If the token is cancelled during the delay, Task.Delay
				// throws and control goes to the outer catch rather than the cancellation branch
				// below.
				while (!compressCompleted && !compressFailed && !token.IsCancellationRequested)
				{
					await Task.Delay(1000, token);

					// 检查是否超时（30秒内没有收到任何状态更新）
					if (lastStatusTime.HasValue)
					{
						// After the first matching push, the limit is measured from the latest
						// push. For example, pushes until t=10s followed by silence fail on the
						// first check after t=40s.
						double secondsSinceLastStatus = (DateTime.Now - lastStatusTime.Value).TotalSeconds;
						if (secondsSinceLastStatus > 30)
						{
							NLogHelper.LogWarn($"节目协议：超过{30}秒未收到状态更新，判定为超时失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}，距离最后状态: {secondsSinceLastStatus:F1}秒");
							compressFailed = true;
							compressError = $"超过{30}秒未收到状态更新";
							break;
						}
						// Skips the since-subscribe check, which applies only before any push has
						// arrived.
						continue;
					}

					// 如果订阅后30秒内都没有收到任何状态更新，也判定为失败
					if ((DateTime.Now - subscribeTime).TotalSeconds > 30)
					{
						// No matching push yet: time is measured from subscribeTime, which was
						// taken before the compress request, so waiting for the compress response
						// also counts.
						NLogHelper.LogWarn($"节目协议：订阅后{30}秒内未收到任何状态更新，判定为超时失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
						compressFailed = true;
						compressError = $"订阅后{30}秒内未收到任何状态更新";
						break;
					}
				}

				// 取消订阅压缩进度推送
				if (!string.IsNullOrEmpty(wsTag) && unsubscribeAction != null)
				{
					NLogHelper.LogDebug($"节目协议：取消订阅WebSocket，设备SN: {deviceModel?.Sn ?? "未知"}，tag: {wsTag ?? "未知"}");
					// Stops pushes before the outcome is decided. finally calls unsubscribeAction
					// again with the same arguments.
					unsubscribeAction(deviceModel.Sn, MessageTopic.program_compress_status, wsTag);
				}

				// zipPath is non-empty from here on, so each DeleteRemoteZipFile below really
				// sends a delete request.
				if (token.IsCancellationRequested)
				{
					NLogHelper.LogWarn($"节目协议：压缩中操作被取消，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
					// 操作取消时，执行误操作删除（删除压缩包）
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					requestCallback?.Invoke(ResultData<string>.Create(-1002));
					return;
				}

				if (compressFailed)
				{
					NLogHelper.LogWarn($"节目协议：压缩失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}，错误: {compressError ?? "未知"}");
					// 压缩失败时，执行误操作删除（删除压缩包）
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					requestCallback?.Invoke(ResultData<string>.Create(-1002));
					return;
				}

				if (!compressCompleted && !compressFailed)
				{
					// 压缩未完成也未失败，不应该到达这里
					NLogHelper.LogWarn($"节目协议：压缩未完成且未失败（异常情况），设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
					// 异常情况，执行误操作删除（删除压缩包）
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					requestCallback?.Invoke(ResultData<string>.Create(-1002));
					return;
				}

				#endregion

				#region 阶段3：下载文件（压缩完成后）

				// Path.Combine below throws on a null saveFolder. The outer catch then deletes the
				// remote zip and reports -1002.
				NLogHelper.LogInfo($"节目协议：阶段3-开始下载压缩包，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");

				// 构建本地完整路径
				string localFilePath = Path.Combine(saveFolder, fileName);
				NLogHelper.LogInfo($"节目协议：下载文件路径，设备SN: {deviceModel?.Sn ?? "未知"}，远程路径: {zipPath ?? "未知"}，本地路径: {localFilePath ?? "未知"}");

				// Uses a separate dedup dictionary so that percents already reported during
				// compression do not suppress the same percents during download.
				var tcsDownload = new TaskCompletionSource<bool>(token);
				var downloadProgressReportCount = new Dictionary<int, int>();

				// 创建日志库调用下载接口
				LogRepository logRepo = new LogRepository(deviceModel);
				// Arguments are the local target, the remote zip path, a completion callback, a
				// byte-progress callback and the token.
				logRepo.DownloadLog(localFilePath, zipPath, result =>
				{
					try
					{
						if (result.IsSuccess)
						{
							NLogHelper.LogInfo($"节目协议：下载成功，设备SN: {deviceModel?.Sn ?? "未知"}，本地路径: {localFilePath ?? "未知"}");
							tcsDownload.TrySetResult(true);
						}
						else
						{
							NLogHelper.LogWarn($"节目协议：下载失败，设备SN: {deviceModel?.Sn ?? "未知"}，Code: {result?.Code}，Message: {result?.Message ?? "未知"}");
							// 下载失败时，执行误操作删除（删除远程压缩包）
							DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
							requestCallback?.Invoke(ResultData<string>.Create(result.Code, result.Message));
							tcsDownload.TrySetResult(false);
						}
					}
					catch (Exception ex)
					{
						NLogHelper.LogError($"节目协议：下载回调异常，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}", ex);
						// 下载异常时，执行误操作删除（删除远程压缩包）
						DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
						requestCallback?.Invoke(ResultData<string>.Create(-1002, ex.Message));
						// The await rethrows, and the outer catch deletes once more and reports
						// -1002 again.
						tcsDownload.TrySetException(ex);
					}
				}, (bytesTransferred, totalBytes) =>
				{
					try
					{
						if (token.IsCancellationRequested)
						{
							return;
						}
						// For example, 512 of 2048 bytes gives 25. Truncation turns 99.9% into 99,
						// and an unknown or zero total gives 0.
						int progressOfDownload = totalBytes > 0 ? (int)((double)bytesTransferred / totalBytes * 100) : 0;
						// 去重：只在进度变化时更新
						if (CanReportProgress(progressOfDownload, downloadProgressReportCount))
						{
							NLogHelper.LogDebug($"节目协议：下载进度更新，设备SN: {deviceModel?.Sn ?? "未知"}，整体进度: {progressOfDownload}%，已下载: {bytesTransferred}/{totalBytes}字节");
							progressCallback?.Invoke(CustomTaskStatus.下载, progressOfDownload);
						}
					}
					catch (Exception ex)
					{
						NLogHelper.LogError($"节目协议：下载进度回调异常，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}", ex);
					}
				}, token);

				// 等待下载完成
				bool isDownloadSuccess = await tcsDownload.Task;
				// Cancellation is checked before the result, so even a finished download is
				// reported as -1002 and the remote zip is deleted. The local file is not touched
				// here.
				if (token.IsCancellationRequested)
				{
					NLogHelper.LogWarn($"节目协议：下载中操作被取消，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
					// 下载中取消时，执行误操作删除（删除远程压缩包）
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					requestCallback?.Invoke(ResultData<string>.Create(-1002));
					return;
				}

				// 如果下载失败，直接返回
				if (!isDownloadSuccess)
				{
					NLogHelper.LogWarn($"节目协议：下载任务失败，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
					// 下载失败时，执行误操作删除（删除远程压缩包）
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					// No requestCallback is invoked here, because the download callback already
					// reported the device's failure code.
					return;
				}

				#endregion

				#region 下载成功完成

				// 已成功下载
				NLogHelper.LogDebug($"节目协议：下载完成，更新进度至100%，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
				// Forced to 100 because truncated percents may never reach it.
				progressCallback?.Invoke(CustomTaskStatus.下载, 100);

				// 返回下载文件本地路径
				NLogHelper.LogInfo($"节目协议：下载成功完成，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}，本地路径: {localFilePath ?? "未知"}");
				// Success is reported before the remote zip is deleted. Delete errors are only
				// logged and never change the result.
				requestCallback?.Invoke(ResultData<string>.Create(0, localFilePath));

				// 下载完成后，执行正常删除操作（删除远程压缩包）
				try
				{
					NLogHelper.LogInfo($"节目协议：下载完成开始删除远程压缩包，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}");
					// DeleteRemoteZipFile catches its own exceptions, so this try is a second
					// guard.
					DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
				}
				catch (Exception ex)
				{
					NLogHelper.LogError($"节目协议：下载完成删除远程压缩包异常，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}", ex);
				}

				#endregion
			}
			catch (Exception ex)
			{
				// Catches cancellation from Task.Delay and exceptions rethrown by either
				// TaskCompletionSource await, as well as any other failure.
				NLogHelper.LogError($"节目协议：下载异常，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}", ex);

				// 异常时，执行误操作删除（只要有压缩包路径就删除）
				if (!string.IsNullOrEmpty(zipPath))
				{
					if (deviceProgramRepository != null)
					{
						NLogHelper.LogError($"节目协议：下载异常时删除远程压缩包，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}");
						DeleteRemoteZipFile(deviceProgramRepository, zipPath, deviceModel, identifier);
					}
				}

				requestCallback?.Invoke(ResultData<string>.Create(-1002, ex.Message));
			}
			finally
			{
				// 清理：取消WebSocket订阅
				if (!string.IsNullOrEmpty(wsTag) && unsubscribeAction != null)
				{
					NLogHelper.LogDebug($"节目协议：finally中取消订阅WebSocket，设备SN: {deviceModel?.Sn ?? "未知"}，tag: {wsTag ?? "未知"}");
					// finally runs on every exit from the try, including the early returns, so the
					// subscription is removed even when the compress request fails.
					unsubscribeAction(deviceModel.Sn, MessageTopic.program_compress_status, wsTag);
				}
			}
		}

		/// <summary>
		/// 删除远程压缩包文件
		/// </summary>
		/// <param name="deviceProgramRepository">设备ProgramRepository</param>
		/// <param name="zipPath">压缩包路径</param>
		/// <param name="deviceModel">设备Model</param>
		/// <param name="identifier">节目协议Identifier</param>
		private void DeleteRemoteZipFile(IDeviceProgramRepository deviceProgramRepository, string zipPath, DeviceModel deviceModel, string identifier)
		{
			// Sends the delete request and returns without waiting. The outcome is only logged, so
			// callers cannot tell whether the zip was removed.
			if (string.IsNullOrEmpty(zipPath))
			{
				NLogHelper.LogDebug($"节目协议：zipPath为空，跳过删除，设备SN: {deviceModel?.Sn ?? "未知"}，identifier: {identifier ?? "未知"}");
				return;
			}

			NLogHelper.LogInfo($"节目协议：开始删除远程压缩包，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}");
			try
			{
				deviceProgramRepository.DeleteFile(zipPath, result =>
				{
					try
					{
						if (result.IsSuccess)
						{
							NLogHelper.LogInfo($"节目协议：远程压缩包删除成功，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}");
						}
						else
						{
							NLogHelper.LogWarn($"节目协议：远程压缩包删除失败，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}，Message: {result?.Message ?? "未知"}");
						}
					}
					catch (Exception ex)
					{
						NLogHelper.LogError($"节目协议：删除文件回调异常，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}", ex);
					}
				});
			}
			catch (Exception ex)
			{
				NLogHelper.LogError($"节目协议：删除文件调用异常，设备SN: {deviceModel?.Sn ?? "未知"}，路径: {zipPath ?? "未知"}", ex);
			}
		}

		#region 辅助方法

		/// <summary>
		/// 检查WebSocket压缩状态消息是否匹配当前任务
		/// 如果任务没有identifier，则只接受消息中也没有identifier的消息
		/// 如果任务有identifier，则匹配identifier（支持空字符串和null的匹配）
		/// </summary>
		private static bool IsCompressStatusForTask(string taskIdentifier, string messageIdentifier)
		{
			// Task "a" accepts only "a". A null or empty task identifier accepts only messages
			// whose identifier is null or empty.
			if (!string.IsNullOrEmpty(taskIdentifier))
			{
				// 任务有identifier，需要精确匹配（两者都不为空且相等）
				return taskIdentifier == messageIdentifier;
			}

			// 任务没有identifier，只接受消息中也没有identifier的消息（都为空或null）
			return string.IsNullOrEmpty(messageIdentifier);
		}

		/// <summary>
		/// 检查是否可以上报进度（防止重复上报相同进度）
		/// </summary>
		/// <param name="currentProgress">当前进度</param>
		/// <param name="progressReportCount">进度上报计数字典</param>
		/// <param name="sameProgressReportMaxCount">相同进度最大上报次数</param>
		/// <returns>是否可以上报</returns>
		private bool CanReportProgress(int currentProgress, Dictionary<int, int> progressReportCount, int sameProgressReportMaxCount = 1)
		{
			// Counts reports per percent value without requiring progress to rise. With the
			// default limit of 1, a later 40 after 50 is still reported if 40 was never seen, but
			// a second 50 is not.
			if (!progressReportCount.ContainsKey(currentProgress))
			{
				progressReportCount[currentProgress] = 1;
				return true;
			}

			if (progressReportCount[currentProgress] < sameProgressReportMaxCount)
			{
				progressReportCount[currentProgress]++;
				return true;
			}

			return false;
		}

		#endregion
	}
}
