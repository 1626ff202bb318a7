/*
 * Reads and writes a device's brightness settings through gateway GET and POST calls to two
 * endpoints, mode and policy. It translates between the device's single policy shape
 * (BrightSolution, with typed conditions and a segment config) and separate auto and timed
 * solution shapes. Every method is asynchronous and reports only through its onResult callback.
 * Reading the mode may chain a policy read to decide whether AUTO should be reported as TIMES,
 * while writing the mode turns TIMES back into AUTO, so the device is only ever sent AUTO for
 * either kind.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System.Collections.Generic;
using System.Linq;

namespace brireria.Core.Device.Control.Brightness
{
    public class BrightnessRepository : BrightnessCommonRepository
    {
        /// <summary>
        /// The DeviceModel passed to every gateway call below is read from the base class, not from
        /// this class.
        /// </summary>
        public BrightnessRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// 获取当前在线的亮度器件属性
        /// </summary>
        /// <param name="onResult"></param>
        public override void GetModel(System.Action<ResultData<BrightnessMode>> onResult)
        {
            // A GET on the mode endpoint, sent with null for both the extra parameters and the
            // body.
            GatewayProtocol.Instance.GetAsync<BrightnessMode>(result =>
            {
                if (result.IsSuccess)
                {
                    // The follow-up policy read runs only for a successful read whose mode is
                    // AUTO; if Data is null, the null-conditional comparison is false and the
                    // result goes out unchanged.
                    if (result.Data?.AdjustModel == Control.CommonModel.CommonEnum.AdjustModel.AUTO)
                    {
                        // 检查策略条件类型
                        GetOldAdjustSolution(adjustResult =>
                        {
                            // If the policy read fails or returns no data, the mode result is
                            // passed on still marked AUTO.
                            if (adjustResult.IsSuccess && adjustResult.Data != null)
                            {
                                // For example, conditions [TIMING, AUTO] give counts 1 and 1, so
                                // the mode becomes TIMES; [AUTO] alone or an empty list gives
                                // AUTO.
                                int timingConditionCount = adjustResult.Data?.Conditions?.Count(x => x.ConditionType == ConditionType.TYPE_TIMING) ?? 0;
                                int autoConditionCount = adjustResult.Data?.Conditions?.Count(x => x.ConditionType == ConditionType.TYPE_AUTO) ?? 0;

                                // TYPE_TIMING 和 TYPE_AUTO 同时存在，则为定时调节，否则为自动调节
                                if (timingConditionCount > 0 && autoConditionCount > 0)
                                {
                                    // 归一为自动调节默认为定时调节
                                    result.Data.AdjustModel = Control.CommonModel.CommonEnum.AdjustModel.TIMES;
                                }
                                else if (timingConditionCount > 0)
                                {
                                    // 定时
                                    result.Data.AdjustModel = Control.CommonModel.CommonEnum.AdjustModel.TIMES;
                                }
                                else
                                {
                                    // 自动
                                    result.Data.AdjustModel = Control.CommonModel.CommonEnum.AdjustModel.AUTO;
                                }
                            }

                            // The caller receives the original mode result, whose Data may have
                            // been changed above, from inside the policy callback.
                            onResult?.Invoke(result);
                        });
                        // This return keeps onResult from firing a second time at the end of the
                        // outer callback.
                        return;
                    }
                }
                // Reached for a failed read, null data or any mode other than AUTO.
                onResult?.Invoke(result);
            },
            DeviceModel,
            "/terminal/core/v1/brightness/mode",
            null,
            null);
        }

        /// <summary>
        /// Raw policy read shared by GetModel and GetAutoAdjustSolution; the result is forwarded
        /// untouched.
        /// </summary>
        private void GetOldAdjustSolution(System.Action<ResultData<BrightSolution>> onResult)
        {
            GatewayProtocol.Instance.GetAsync<BrightSolution>(result =>
            {
                onResult?.Invoke(result);
            },
            DeviceModel,
            "/terminal/core/v1/brightness/policy",
            null,
            null);
        }

        /// <summary>
        /// 设置当前在线的亮度器件属性
        /// </summary>
        /// <param name="model"></param>
        public override void SetModel(BrightnessMode model, System.Action<ResultData<BrightnessMode>> onResult)
        {
            // 兼容老的 type，将 TIMES 转换为 AUTO
            if (model.AdjustModel == CommonEnum.AdjustModel.TIMES)
            {
                // This changes the caller's own model object, so after the call the caller sees
                // AUTO instead of TIMES.
                model.AdjustModel = CommonEnum.AdjustModel.AUTO;
            }

            // The server's response is passed straight through to the caller.
            GatewayProtocol.Instance.PostAsync<BrightnessMode>(result =>
            {
                onResult?.Invoke(result);
            },
            DeviceModel,
            "/terminal/core/v1/brightness/mode",
            null,
            model);
        }

        /// <summary>
        /// 获取当前在线的亮度调节方案
        /// </summary>
        /// <param name="onResult"></param>
        public override void GetAutoAdjustSolution(System.Action<ResultData<AutoBrightSolution>> onResult)
        {
            // Builds the auto solution from the same policy read used when resolving the mode.
            GetOldAdjustSolution(result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    // Only TIMING conditions are counted here; AUTO conditions do not affect which
                    // branch is taken.
                    int timingConditionCount = result.Data?.Conditions?.Count(x => x.ConditionType == ConditionType.TYPE_TIMING) ?? 0;

                    // 新老屏幕都可以设置定时，因此 TYPE_TIMING 时，应该以老屏幕为主
                    if (result.Data.SegmentConfig != null && result.Data.SegmentConfig.Segments?.Count > 0 && timingConditionCount > 0)
                    {
                        // A success with null Data means the policy is being treated as timed. For
                        // example, 3 segments plus 1 timing condition lands here.
                        onResult?.Invoke(ResultData<AutoBrightSolution>.Success(null, result.OriginalMessage, result.OriginalData, result.Sn));
                    }
                    else
                    {
                        // Missing segments or optical-failure info default to an empty list and a
                        // new object, so callers get non-null members.
                        var solution = new AutoBrightSolution
                        {
                            SegmentList = result.Data.SegmentConfig?.Segments?.ToList() ?? new List<Segment>(),
                            OpticalFailureInfo = result.Data.SegmentConfig?.OpticalFailureInfo ?? new OpticalFailureInfo()
                        };

                        onResult?.Invoke(ResultData<AutoBrightSolution>.Success(solution, result.OriginalMessage, result.OriginalData, result.Sn));
                    }
                }
                else
                {
                    // A failed read or null Data becomes an Error that carries the gateway's code,
                    // message and serial.
                    onResult?.Invoke(ResultData<AutoBrightSolution>.Error(result.Code, result.OriginalMessage, result.OriginalData, result.Sn));
                }
            });
        }

        /// <summary>
        /// 设置当前在线的亮度调节方案
        /// </summary>
        /// <param name="policy"></param>
        public override void SetAutoAdjustSolution(AutoBrightSolution policy, System.Action<ResultData<AutoBrightSolution>> onResult)
        {
            // Holds, in order: maximum and minimum environment brightness, maximum and minimum
            // screen brightness, then the segment count.
            List<float> args = new List<float>();

            // Max and Min throw on an empty sequence, so with no segments args stays empty.
            // Example: environment 10 and 500 with screen 20 and 100 gives [500, 10, 100, 20, 2].
            if (policy.SegmentList.Count > 0)
            {
                args.Add(policy.SegmentList.Max(x => x.EnvironmentBrightness)); // arg0
                args.Add(policy.SegmentList.Min(x => x.EnvironmentBrightness)); // arg1
                args.Add(policy.SegmentList.Max(x => x.ScreenBrightness)); // arg2
                args.Add(policy.SegmentList.Min(x => x.ScreenBrightness)); // arg3
                args.Add(policy.SegmentList.Count);  // arg4: 标准段项数
            }

            var solution = new BrightSolution();

            // Keeps only the TYPE_AUTO conditions from whatever a new BrightSolution starts with.
            solution.Conditions = solution.Conditions.Where(x => x.ConditionType == ConditionType.TYPE_AUTO).ToList();

            // When none remain, one AUTO condition is added that repeats the curve in the older
            // per-condition fields.
            if (solution.Conditions.Count == 0)
            {
                // 3.82.18i 以下的老设备兼容
                solution.Conditions.Add(new Condition()
                {
                    ConditionType = ConditionType.TYPE_AUTO,
                    Cron = ["0 0 0 * * ? *"],
                    Args = args, // 旧策略字段
                    OpticalFailureInfo = policy.OpticalFailureInfo, // 旧策略字段
                    StartTime = policy.StartTime,  // 旧策略字段
                    EndTime = policy.EndTime, // 旧策略字段
                    Segments = policy.SegmentList,  // 旧策略字段
                    IsConditionEnable = true // 旧策略字段
                });
            }

            // The same segment list, optical info and args are sent again in SegmentConfig; these
            // are shared references to the caller's objects, not copies.
            solution.SegmentConfig = new SegmentConfig()
            {
                OpticalFailureInfo = policy.OpticalFailureInfo,
                Segments = policy.SegmentList,
                Args = args
            };

            // The reply has null Data, and whether it counts as success depends only on the
            // returned code.
            GatewayProtocol.Instance.PostAsync<BrightSolution>(setResult =>
            {
                onResult?.Invoke(ResultData<AutoBrightSolution>.Create(setResult.Code, null, setResult.OriginalMessage, setResult.OriginalData, setResult.Sn));
            },
            DeviceModel,
            "/terminal/core/v1/brightness/policy",
            null,
            solution);
        }

        /// <summary>
        /// 获取当前在线的定时调节方案
        /// </summary>
        /// <param name="onResult"></param>
        public override void GetTimesAdjustSolution(System.Action<ResultData<TimesBrightSolution>> onResult)
        {
            // Issues the same policy GET as GetOldAdjustSolution, but inline, so a failure can be
            // logged.
            GatewayProtocol.Instance.GetAsync<BrightSolution>(getResult =>
            {
                if (getResult.IsSuccess && getResult.Data != null)
                {
                    // Mirrors GetAutoAdjustSolution, with the roles of the two condition types
                    // swapped.
                    int autoConditionCount = getResult.Data?.Conditions?.Count(x => x.ConditionType == ConditionType.TYPE_AUTO) ?? 0;

                    // 新老屏幕都可以设置定时，因此 TYPE_AUTO 时，应该以老屏幕为主
                    if (getResult.Data?.SegmentConfig != null && getResult.Data.SegmentConfig.Segments?.Count > 0
                        && autoConditionCount > 0)
                    {
                        // Null Data here means segments exist alongside AUTO conditions, so the
                        // policy is treated as automatic rather than timed.
                        onResult?.Invoke(ResultData<TimesBrightSolution>.Success(null, getResult.OriginalMessage, getResult.OriginalData, getResult.Sn));
                    }
                    else
                    {
                        // Only TIMING conditions are turned into time conditions; when none exist,
                        // the result is an empty list.
                        var conditions = getResult.Data?.Conditions?.Where(x => x.ConditionType == ConditionType.TYPE_TIMING) ?? [];

                        // ScreenBrightness is taken from the first Args value, matching the
                        // one-element Args list that SetTimesAdjustSolution writes; an empty Args
                        // list gives 0.
                        var solution = new TimesBrightSolution
                        {
                            Conditions = conditions.Select(x => new TimeCondition
                            {
                                Cron = x.Cron,
                                StartTime = x.StartTime,
                                EndTime = x.EndTime,
                                ScreenBrightness = x.Args.FirstOrDefault(),
                                Enable = x.IsConditionEnable
                            }).ToList()
                        };

                        onResult?.Invoke(ResultData<TimesBrightSolution>.Success(solution, getResult.OriginalMessage, getResult.OriginalData, getResult.Sn));
                    }
                }
                else
                {
                    // Logs the device serial, code and message before reporting the error.
                    Brireria.Base.Log.NLogHelper.LogInfo($"Old GetTimesAdjustSolution failed sn:{DeviceModel.Sn} code:{getResult.Code} msg:{getResult.OriginalMessage}");

                    onResult?.Invoke(ResultData<TimesBrightSolution>.Error(getResult.Code, getResult.OriginalMessage, getResult.OriginalData, getResult.Sn));
                }
            },
            DeviceModel,
            "/terminal/core/v1/brightness/policy",
            null,
            null);
        }

        /// <summary>
        /// 设置当前在线的定时调节方案
        /// </summary>
        /// <param name="policy"></param>
        public override void SetTimesAdjustSolution(TimesBrightSolution policy, System.Action<ResultData<TimesBrightSolution>> onResult)
        {
            // The posted policy carries only TIMING conditions; no segment config is filled in
            // here.
            var solution = new BrightSolution();

            // Each time condition becomes one TIMING condition; for example, brightness 80 is sent
            // as Args [80].
            solution.Conditions = policy.Conditions.Select(x => new Condition
            {
                ConditionType = ConditionType.TYPE_TIMING,
                Cron = x.Cron,
                Args = new List<float> { x.ScreenBrightness },
                StartTime = x.StartTime,
                EndTime = x.EndTime,
                IsConditionEnable = x.Enable
            }).ToList();

            GatewayProtocol.Instance.PostAsync<BrightSolution>(setResult =>
            {
                // The caller is notified first, and the code and message are logged afterwards.
                onResult?.Invoke(ResultData<TimesBrightSolution>.Create(setResult.Code, null, setResult.OriginalMessage, setResult.OriginalData, setResult.Sn));

                Brireria.Base.Log.NLogHelper.LogInfo($"Old SetTimesAdjustSolution success sn:{DeviceModel.Sn} code:{setResult.Code} msg:{setResult.OriginalMessage}");
            },
            DeviceModel,
            "/terminal/core/v1/brightness/policy",
            null,
            solution);
        }

        /// <summary>
        /// 旧方式使用亮度拷贝
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        public override void SetBrightnessPolicy(BrightSolution policy, System.Action<ResultData<object>> onResult)
        {
            // Posts the caller's BrightSolution unchanged to the policy endpoint and reports only
            // the outcome, with null Data.
            GatewayProtocol.Instance.PostAsync<BrightSolution>(result =>
            {
                onResult?.Invoke(ResultData<object>.Create(result.Code, null, result.OriginalMessage, result.OriginalData, result.Sn));
            },
            DeviceModel,
            "/terminal/core/v1/brightness/policy",
            null,
            policy);
        }
    }
}
