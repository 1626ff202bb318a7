/*
 * Computes how long a program and its pages play, from page-level rules and the durations of their
 * media widgets. CollectWidgetDurations produces the page durations by turning each loose widget
 * and each widget container into one entry, and the longest entry sets the page length. Along the
 * way it rewrites non-video widgets so that their repeat counts are folded into Duration.
 * GetTotalDurationBySceneItem and the two Recalculate methods cache that single-pass maximum in
 * CalculatedDuration. GetTotalDurationByPlayListData reuses that cached value unless told to
 * recalculate. Duration-rule pages and JT programs skip the widget maths and use the stored
 * Duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program
{
	public static class Utils
	{
		public static bool IsDurationRule(string rules)
		{
			// Matching ignores case, and null, empty or blank rules count as not duration-based.
			if (string.IsNullOrWhiteSpace(rules))
			{
				return false;
			}
			return rules.ToUpper() == "DURATION";
		}

		/// <summary>
		/// 平台 JSON 中 Rules/TaskRules 常见枚举，用于播放统计时判断按「次数」累加。
		/// </summary>
		public static bool IsTimesRule(string rules)
		{
			// A missing rule counts as the times rule, the opposite of IsDurationRule, so a page
			// with no rule is counted by plays.
			if (string.IsNullOrWhiteSpace(rules))
			{
				return true;
			}

			string u = rules.ToUpper();
			return u == "TIMES" || u == "TIMES_COMPLETE";
		}

		/// <summary>
		/// 根据终端能力报告将当前播放规则转换为设备需要支持的规则
		/// </summary>
		/// <param name="currentRule">当前播放规则</param>
		/// <param name="isSupportPageDuration">设备是否支持页面级次条件(TIMES_COMPLETE)</param>
		/// <returns>设备需要支持的规则</returns>
		public static string ConvertRuleForDevice(string currentRule, bool isSupportPageDuration)
		{
			// 默认为次数规则
			if (string.IsNullOrWhiteSpace(currentRule))
			{
				return "TIMES";
			}

			// Any rule other than DURATION, TIMES or TIMES_COMPLETE falls through to TIMES. For
			// example, "times_complete" on a device without page-level support becomes "TIMES",
			// and an unknown "ABC" becomes "TIMES" either way.
			string upperRule = currentRule.ToUpper();

			// 时长规则直接返回
			if (upperRule == "DURATION")
			{
				return "DURATION";
			}

			// 次数/次满时长规则根据设备能力转换
			if (isSupportPageDuration)
			{
				if (upperRule == "TIMES" || upperRule == "TIMES_COMPLETE")
				{
					return "TIMES_COMPLETE";
				}
			}
			else
			{
				if (upperRule == "TIMES" || upperRule == "TIMES_COMPLETE")
				{
					return "TIMES";
				}
			}

			// 默认返回次数规则
			return "TIMES";
		}

		/// <summary>
		/// 收集一个页面容器中所有媒体组件的时长
		/// </summary>
		/// <param name="item">页面数据</param>
		/// <returns>所有媒体组件的时长列表</returns>
		private static List<long> CollectWidgetDurations(SceneData item)
		{
			// Each loose page widget adds one entry, and each container adds one entry holding the
			// sum of its widgets. For example, widgets of 5000 and 8000 plus a container with 3000
			// and 4000 give [5000, 8000, 7000]. A null widget adds 0, and a null page yields an
			// empty list.
			List<long> durations = new List<long>();

			if (item?.Page == null)
			{
				return durations;
			}

			// 1. 收集页面中的普通媒体组件时长
			if (item.Page.Widgets != null)
			{
				foreach (WidgetData widget in item.Page.Widgets)
				{
					// This call also rewrites any non-video widget whose RepeatCount exceeds 1, so
					// collecting durations changes the widget data.
					long duration = NormalizeWidgetRepeatCountInCalculation(widget);
					durations.Add(duration);
				}
			}

			// 2. 收集页面中的组件容器内媒体组件时长
			if (item.Page.WidgetContainers != null)
			{
				foreach (WidgetContainerData widgetContainer in item.Page.WidgetContainers)
				{
					if (widgetContainer?.Contents?.Widgets != null)
					{
						// A container whose widget list exists but is empty still adds an entry of
						// 0.
						long containerDuration = 0;
						// Containers whose Contents has no Widgets list are skipped, as in
						// NormalizeWidgetRepeatCount.
						foreach (WidgetData widget in widgetContainer.Contents.Widgets)
						{
							long duration = NormalizeWidgetRepeatCountInCalculation(widget);
							containerDuration += duration;
						}
						// 每个容器的总时长应该作为一个条目添加到列表中
						durations.Add(containerDuration);
					}
				}
			}

			return durations;
		}

		/// <summary>
		/// 计算时兼容处理：将媒体次数合并到时长中
		/// </summary>
		/// <param name="widget">媒体组件</param>
		/// <returns>处理后的时长</returns>
		private static long NormalizeWidgetRepeatCountInCalculation(WidgetData widget)
		{
			if (widget == null)
			{
				return 0;
			}

			// A missing RepeatCount counts as one play.
			long repeatCount = widget.RepeatCount ?? 1;
			// Video widgets return their Duration unchanged, ignoring their RepeatCount and
			// leaving it as it is.
			if (widget.Type == MediaTypeEnum.VIDEO.ToString())
			{
				return widget.Duration;
			}

			// A RepeatCount of 0 or below gives a product of 0 or less, and nothing is rewritten.
			long calculatedDuration = widget.Duration * repeatCount;

			// 如果次数大于1，进行兼容转换：时长 = 时长 × 次数，次数 = 1
			if (repeatCount > 1)
			{
				long originalDuration = widget.Duration;
				long originalRepeatCount = repeatCount;

				// The product is written back with RepeatCount 1, so later calls return the same
				// value. For example, 2000ms × 3 becomes Duration 6000 with RepeatCount 1, and
				// later calls read the 6000 directly.
				widget.Duration = originalDuration * originalRepeatCount;
				widget.RepeatCount = 1;

				// 记录兼容处理日志
				NLogHelper.LogWarn($"播放时长：兼容处理 {widget.Name} - 原时长: {originalDuration}ms, 原重复次数: {originalRepeatCount}, " +
					$"已自动转换：时长 {widget.Duration}ms, 重复次数 1");

				// 更新计算值
				calculatedDuration = widget.Duration;
			}

			return calculatedDuration;
		}

		/// <summary>
		/// Sets RepeatCount to 1 on every non-null widget whose RepeatCount is above 1, both loose
		/// and inside containers. Non-video widgets get Duration × RepeatCount, so 1500ms × 4
		/// becomes 6000ms. Video widgets keep their Duration and just lose the extra count,
		/// matching how the duration calculation ignores video repeat counts. The summary info log
		/// is written only when at least one widget changed.
		/// </summary>
		public static void NormalizeWidgetRepeatCount(PlayListData playListData)
		{
			if (playListData == null || playListData.SceneItems == null)
			{
				return;
			}

			int totalNormalized = 0;

			foreach (var sceneItem in playListData.SceneItems)
			{
				if (sceneItem?.Page == null)
				{
					continue;
				}

				if (sceneItem.Page.Widgets != null)
				{
					foreach (var widget in sceneItem.Page.Widgets)
					{
						if (widget == null)
						{
							continue;
						}

						if (widget.RepeatCount.HasValue && widget.RepeatCount.Value > 1)
						{
							if (widget.Type == MediaTypeEnum.VIDEO.ToString())
							{
								widget.RepeatCount = 1;
								totalNormalized++;
								NLogHelper.LogDebug($"兼容处理：视频媒体 {widget.Name} 丢弃历史次数，保持时长 {widget.Duration}ms，次数重置为1");
							}
							else
							{
								long originalDuration = widget.Duration;
								long originalRepeatCount = widget.RepeatCount.Value;

								widget.Duration = originalDuration * originalRepeatCount;
								widget.RepeatCount = 1;

								totalNormalized++;
								NLogHelper.LogDebug($"兼容处理：媒体 {widget.Name} 次数转换：时长 {originalDuration}ms × 次数 {originalRepeatCount} = {widget.Duration}ms，次数已设置为1");
							}
						}
					}
				}

				if (sceneItem.Page.WidgetContainers != null)
				{
					foreach (var container in sceneItem.Page.WidgetContainers)
					{
						// Containers with no Contents or no widget list are skipped.
						if (container?.Contents?.Widgets != null)
						{
							foreach (var widget in container.Contents.Widgets)
							{
								if (widget == null)
								{
									continue;
								}

								if (widget.RepeatCount.HasValue && widget.RepeatCount.Value > 1)
								{
									if (widget.Type == MediaTypeEnum.VIDEO.ToString())
									{
										widget.RepeatCount = 1;
										totalNormalized++;
										NLogHelper.LogDebug($"兼容处理：容器内视频媒体 {widget.Name} 丢弃历史次数，保持时长 {widget.Duration}ms，次数重置为1");
									}
									else
									{
										long originalDuration = widget.Duration;
										long originalRepeatCount = widget.RepeatCount.Value;

										widget.Duration = originalDuration * originalRepeatCount;
										widget.RepeatCount = 1;

										totalNormalized++;
										NLogHelper.LogDebug($"兼容处理：容器内媒体 {widget.Name}  次数转换：时长 {originalDuration}ms × 次数 {originalRepeatCount} = {widget.Duration}ms，次数已设置为1");
									}
								}
							}
						}
					}
				}
			}

			if (totalNormalized > 0)
			{
				NLogHelper.LogInfo($"兼容处理完成：节目 {playListData.Name} 共转换 {totalNormalized} 个媒体的次数为时长");
			}
		}

		public static long GetTotalDurationByPlayListData(PlayListData playListData, bool recalculateAll = false)
		{
			long totalDuration = 0;

			// Sums page play times across the program, skipping null pages and pages with no Page
			// data.
			if (playListData != null && playListData.SceneItems != null)
			{
				foreach (SceneData item in playListData.SceneItems)
				{
					if (item == null || item.Page == null)
					{
						continue;
					}

					// 判断是否为时长规则，或者是 JT 协议节目
					if (IsDurationRule(item.Rules) || playListData.ProgramType.IsJtProgram())
					{
						// Duration-rule pages, and every page of a JT program, use their stored
						// Duration; a page with no Duration adds nothing.
						if (item.Duration.HasValue)
						{
							totalDuration += item.Duration.Value;
						}
					}
					else
					{
						// 计算页面时长
						long itemDuration = 0;

						// With recalculateAll, each page goes through GetTotalDurationBySceneItem,
						// which also refreshes its CalculatedDuration and may rewrite widget data.
						if (recalculateAll)
						{
							// 强制重新计算所有页面时长
							itemDuration = GetTotalDurationBySceneItem(item);
						}
						else
						{
							// 优先使用存储的 CalculatedDuration，避免重复计算
							if (item.CalculatedDuration.HasValue && item.CalculatedDuration.Value > 0)
							{
								// CalculatedDuration holds a single pass, so it is multiplied by
								// the page RepeatCount here: 8000ms cached with RepeatCount 3 adds
								// 24000ms. A cached value of 0 is treated as missing and
								// recalculated.
								itemDuration = item.CalculatedDuration.Value * item.RepeatCount;
							}
							else
							{
								// 如果没有存储值，则实时计算
								itemDuration = GetTotalDurationBySceneItem(item);
							}
						}

						totalDuration += itemDuration;
					}
				}
			}

			return totalDuration;
		}

		/// <summary>
		/// 获取页面的总播放时长(根据布局中组件的时长计算)
		/// </summary>
		/// <param name="item">页面</param>
		/// <returns></returns>
		public static long GetTotalDurationBySceneItem(SceneData item)
		{
			// item must not be null, because RepeatCount is read before any check; a null Page
			// simply yields no durations.
			long totalDuration = 0;
			List<long> durations = new List<long>();
			long pageRepeatCount = item.RepeatCount;
			bool isTimesRule = IsTimesRule(item.Rules);

			// 使用统一的方法收集组件时长（包括普通媒体组件和容器内媒体组件）
			durations = CollectWidgetDurations(item);

			// 根据计算出的最大时长更新时长
			if (durations.Count > 0)
			{
				// The longest entry sets the page length. For example, entries [5000, 8000, 7000]
				// with RepeatCount 2 under a times rule give CalculatedDuration 8000 and a total
				// of 16000, while under another rule the total is 8000.
				long maxDuration = durations.Max();

				// 统一始终存储单次（非×次数）时间
				item.CalculatedDuration = maxDuration;
				if (isTimesRule)
				{
					// 次数规则页面：用最大时长 × 页面总次数作为播放总时长
					totalDuration = maxDuration * pageRepeatCount;
				}
				else
				{
					totalDuration = maxDuration;
				}
			}
			else
			{
				// 若未收到有效媒体时长，应更新为0
				if (isTimesRule)
				{
					// 次数规则页面，时长置0
					item.CalculatedDuration = 0;
					totalDuration = 0;
				}
				else
				{
					// 若页面计算时长为0，但存储了Duration大于0，则赋值CalculatedDuration为存储的Duration，充当播放统计的时长
					if (item.Duration.HasValue && item.Duration.Value > 0)
					{
						// With no entries, a non-times page with a positive Duration falls back to
						// that Duration. Otherwise the total is 0 and CalculatedDuration keeps its
						// earlier value.
						totalDuration = item.Duration.Value;
						item.CalculatedDuration = item.Duration.Value;
					}
				}
			}

			// 日志记录：计算时长与当前Duration不一致的情况
			if (item.Duration.HasValue && item.Duration.Value != totalDuration)
			{
				// For times-rule pages the compared total includes the repeat count, so a Duration
				// holding one pass is logged as different whenever RepeatCount exceeds 1.
				NLogHelper.LogWarn($"播放时长：页面 {item.Page?.Name} 计算时长与当前 Duration 不一致，" +
					$"计算值: {totalDuration}ms，当前值: {item.Duration.Value}ms，差值: {Math.Abs(totalDuration - item.Duration.Value)}ms");
			}

			return totalDuration;
		}

		/// <summary>
		/// 核心计算逻辑：只计算页面播放时长，不进行任何赋值操作
		/// 这是一个纯计算方法，供其他方法调用
		/// </summary>
		/// <param name="item">页面数据</param>
		/// <param name="isJtProgram">是否为 JT 协议节目（JT 节目不根据页面组件重算）</param>
		/// <returns>计算出的页面播放时长（毫秒），如果无法计算则返回 0</returns>
		private static long CalculatePageDurationCore(SceneData item, bool isJtProgram)
		{
			// Returns the single-pass maximum without touching Duration or CalculatedDuration,
			// though collecting durations can still rewrite widget RepeatCount and Duration. A
			// result of 0 can mean either no entries or entries that are all 0, so callers count
			// the entries again to tell the two apart.
			if (item == null)
			{
				return 0;
			}

			// JT 协议节目不根据页面组件重算页面时长
			if (isJtProgram)
			{
				return 0;
			}

			if (item.Page == null)
			{
				return 0;
			}

			// 使用统一的方法收集组件时长
			List<long> durations = CollectWidgetDurations(item);

			if (durations.Count > 0)
			{
				return durations.Max();
			}

			return 0;
		}

		/// <summary>
		/// 模式A：仅重算并刷新页面级播放时长（自动派生时长）的 CalculatedDuration，
		/// 不覆盖用户输入 Duration。
		/// 适用场景：页面修改、新建节目、布局导入等--这些动作不应擅自把用户填的页面时长改掉。
		/// 注意：调用方应负责通知UI和发布节目。
		/// </summary>
		/// <param name="item">页面数据</param>
		/// <param name="isJtProgram">是否为 JT 协议节目</param>
		public static void RecalculatePageDurationCalcOnly(SceneData item, bool isJtProgram = false)
		{
			if (item == null)
			{
				NLogHelper.LogDebug($"播放时长（模式A）：页面数据为空，无法计算");
				return;
			}

			// These old values are captured before any change, for logging only.
			string pageName = item.Page?.Name ?? "未知页面";
			Guid pageUuid = item.Uuid;
			string pageRules = item.Rules ?? "TIMES";
			long? oldDuration = item.Duration;
			long? oldCalculatedDuration = item.CalculatedDuration;

			NLogHelper.LogInfo($"播放时长（模式A）：开始计算 - 页面: {pageName} (UUID: {pageUuid}), 规则: {pageRules}, 当前Duration: {oldDuration}ms, 当前CalculatedDuration: {oldCalculatedDuration}ms, JT节目: {isJtProgram}");

			// 调用核心计算逻辑
			long newDuration = CalculatePageDurationCore(item, isJtProgram);

			// 如果成功计算出有效时长
			if (newDuration > 0)
			{
				// 模式A：只更新CalculatedDuration，不修改Duration
				// 用于：页面修改、新建节目、布局导入等场景
				// 保持用户输入的Duration不变
				item.CalculatedDuration = newDuration;

				NLogHelper.LogInfo($"播放时长（模式A）：计算完成 - 页面: {pageName} (UUID: {pageUuid}), " +
					$"CalculatedDuration: {oldCalculatedDuration}ms -> {newDuration}ms, Duration保持不变: {oldDuration}ms");
			}
			else
			{
				if (isJtProgram)
				{
					NLogHelper.LogDebug($"播放时长（模式A）：JT 节目不根据页面组件重算 CalculatedDuration - 页面: {pageName} (UUID: {pageUuid})");
					return;
				}

				// A 0 result with no entries means an empty page, which clears CalculatedDuration.
				// Entries that are all 0 leave the previous CalculatedDuration in place.
				int jtCalcWidgetCount = CollectWidgetDurations(item).Count;
				if (jtCalcWidgetCount == 0)
				{
					item.CalculatedDuration = 0;
					NLogHelper.LogInfo($"播放时长（模式A）：无组件，CalculatedDuration 置 0 - 页面: {pageName} (UUID: {pageUuid}), 旧值: {oldCalculatedDuration}ms");
				}
				else
				{
					NLogHelper.LogDebug($"播放时长（模式A）：计算结果为0或无效 - 页面: {pageName} (UUID: {pageUuid})");
				}
			}
		}

		/// <summary>
		/// 模式B：重算播放时长并按计算值覆盖 Duration 输入值。
		/// 适用场景：添加/删除媒体等组件结构变化动作--这些动作才会让页面天然出界，需要回写。
		/// 注意：调用方应负责通知UI和发布节目。
		/// </summary>
		/// <param name="item">页面数据</param>
		/// <param name="isJtProgram">是否为 JT 协议节目</param>
		public static void RecalculatePageDurationAndOverride(SceneData item, bool isJtProgram = false)
		{
			if (item == null)
			{
				NLogHelper.LogDebug($"播放时长（模式B）：页面数据为空，无法计算");
				return;
			}

			string pageName = item.Page?.Name ?? "未知页面";
			Guid pageUuid = item.Uuid;
			string pageRules = item.Rules ?? "TIMES";
			long? oldDuration = item.Duration;
			long? oldCalculatedDuration = item.CalculatedDuration;

			NLogHelper.LogInfo($"播放时长（模式B）：开始计算 - 页面: {pageName} (UUID: {pageUuid}), 规则: {pageRules}, 当前Duration: {oldDuration}ms, 当前CalculatedDuration: {oldCalculatedDuration}ms, JT节目: {isJtProgram}");

			// 调用核心计算逻辑
			long newDuration = CalculatePageDurationCore(item, isJtProgram);

			// 如果成功计算出有效时长
			if (newDuration > 0)
			{
				// Duration is overwritten only when the new maximum differs from the stored
				// CalculatedDuration, or when none is stored, so a user-set Duration survives
				// edits that leave the maximum unchanged. For example, stored 8000 and new 8000
				// keep Duration, while a new 10000 sets both fields to 10000.
				bool shouldOverrideDuration = false;

				// 标记是否需要覆盖Duration（只有当计算值变化或首次设置时才覆盖）
				if (!oldCalculatedDuration.HasValue || oldCalculatedDuration.Value != newDuration)
				{
					shouldOverrideDuration = true;
					item.CalculatedDuration = newDuration;
					NLogHelper.LogInfo($"播放时长（模式B）：计算值已变化 - 页面: {pageName} (UUID: {pageUuid}), " +
						$"CalculatedDuration: {oldCalculatedDuration}ms -> {newDuration}ms, 将覆盖Duration");
				}
				else
				{
					// 计算值未变化，说明只是布局变化（如坐标），仅校验不覆盖Duration
					NLogHelper.LogInfo($"播放时长（模式B）：计算值未变化 - 页面: {pageName} (UUID: {pageUuid}), " +
						$"CalculatedDuration保持: {oldCalculatedDuration}ms, 仅布局变化，不覆盖Duration，保持用户输入: {oldDuration}ms");
				}

				// 只有在需要覆盖时才修改Duration
				if (shouldOverrideDuration)
				{
					// The single-pass value is written here, not multiplied by RepeatCount.
					item.Duration = newDuration;

					NLogHelper.LogInfo($"播放时长（模式B）：已覆盖Duration - 页面: {pageName} (UUID: {pageUuid}), " +
						$"Duration: {oldDuration}ms -> {newDuration}ms, CalculatedDuration: {oldCalculatedDuration}ms -> {newDuration}ms");
				}
			}
			else
			{
				// Only a non-JT page with no entries zeroes both fields; JT pages and pages whose
				// entries are all 0 leave both fields unchanged.
				if (!isJtProgram && CollectWidgetDurations(item).Count == 0)
				{
					item.CalculatedDuration = 0;
					item.Duration = 0;
					NLogHelper.LogInfo($"播放时长（模式B）：无组件，Duration/CalculatedDuration 置 0 - 页面: {pageName} (UUID: {pageUuid}), 旧Duration: {oldDuration}ms, 旧CalculatedDuration: {oldCalculatedDuration}ms");
				}
				else
				{
					// 无法计算时长时的处理
					NLogHelper.LogDebug($"播放时长（模式B）：计算结果为0或无效 - 页面: {pageName} (UUID: {pageUuid}), JT={isJtProgram}, 组件时长条数={CollectWidgetDurations(item).Count}");
				}
			}
		}

		/// <summary>
		/// 计算播放时长并赋值给页面播放时长【已弃用】（保留以兼容旧代码）
		/// 核心功能：
		///   1. 自动记录计算出的播放时长到item的Duration和CalculatedDuration字段
		///   2. JT 协议节目不根据页面组件重算 Duration/CalculatedDuration，保留原有值
		/// 建议：新代码请使用 RecalculatePageDurationCalcOnly（模式A）或 RecalculatePageDurationAndOverride（模式B）
		/// 注意：调用方应负责通知UI和发布节目
		/// </summary>
		/// <param name="item">页面数据</param>
		/// <param name="isJtProgram">是否为 JT 协议节目</param>
		[Obsolete("建议使用 RecalculatePageDurationCalcOnly（模式A）或 RecalculatePageDurationAndOverride（模式B）替代，以明确是否覆盖用户输入")]
		public static void UpdateTotalDurationBySceneItem(SceneData item, bool isJtProgram = false)
		{
			// 兼容处理：默认使用覆盖行为（模式B）
			RecalculatePageDurationAndOverride(item, isJtProgram);
		}
	}
}
