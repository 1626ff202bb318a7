/*
 * Keeps a group monitoring card's state in step with live WebSocket pushes from each online,
 * logged-in device: hardware alarms, network port faults, program media errors, and whether
 * monitoring is supported at all. When the set of online devices changes, or the app language
 * changes, the card drops all handlers registered under its tag and clears selection state. Then,
 * for each online device, it loads the program list, which sets the selected program, and only
 * after that registers the media, hardware and play-event handlers. Hardware readings go through
 * AddOrUpdate into per-device MonitorInfos. Media errors fill per-device ProgramAbnormalInfos, and
 * SetIconInfo picks the summary icons from those.
 */
using BLL.Program;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Models;
using Config;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Device;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.WebSocketChannel.Model.Program;
using Brireria.Core.Device.WebSocketChannel.Model.Sending;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.Group;
using Brireria.UI.MonitorControl.ViewModel.Group.SettingItem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    using Helper = Brireria.Base.Utils.Helper;

    public class ErrorInfoSettingItemGroupViewModel : AbsGroupSettingItemViewModel
    {
        /// <summary>
        /// Passed with every handler registration and every UnregisterGroupDeviceCard call, so the
        /// handlers this card adds for a device can be removed by serial number and tag alone.
        /// </summary>
        private const string WsHandlerTag = "ErrorInfoSettingItemGroupViewModel";
        private ErrorInfoViewModelBase _BaseViewModel = new ErrorInfoViewModelBase();

        public ErrorInfoViewModelBase BaseViewModel
        {
            get { return _BaseViewModel; }
            set
            {
                _BaseViewModel = value;
                RaisePropertyChanged("BaseViewModel");
            }
        }

        /// <summary>
        /// Resolved once from the resource dictionary here, but the constructor runs
        /// UpdateNoRecordDisplayText right away while IsSupportWebsocket is still false, so the
        /// text starts as "--" until some device is judged to support WebSocket.
        /// </summary>
        private string _noRecordDisplayText = Helper.ResourceDictionaryManager.GetResource("MonitoringErrorTip");

        private bool _isSupportWebsocket;

        public bool IsSupportWebsocket
        {
            get => _isSupportWebsocket;
            set
            {
                // UpdateNoRecordDisplayText runs only when SetProperty reports a change, so
                // assigning the same value twice does not look the resource up again.
                if (SetProperty(ref _isSupportWebsocket, value))
                {
                    UpdateNoRecordDisplayText();
                }
            }
        }

        public string NoRecordDisplayText
        {
            get => _noRecordDisplayText;
            set => SetProperty(ref _noRecordDisplayText, value);
        }

        public bool CanNavigateToDeviceOperationLog
        {
            get
            {
                // True when at least one online device has history recording enabled in its
                // config. A device with a null SFConfig counts as false. The value is computed on
                // each read from _deviceModelList, which holds only devices that were online and
                // logged in at the last list update.
                return _deviceModelList.Any(d => d.SFConfig?.ConfigInfo.Monitoring.HistoryRecord ?? false);
            }
        }

        public Action VideoSourceChanged { get; set; }

        public ErrorInfoSettingItemGroupViewModel()
        {
            // Removing before adding keeps this instance's handler attached once, even if this
            // code runs again for the same object.
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            CommonAppConfig.AppLanguageChanged += LanguageChanged;
            UpdateNoRecordDisplayText();
        }

        /// <summary>
        /// A language switch rebuilds the card for every tracked device. It resets the summary
        /// fields, drops the selected programs, unregisters all tagged handlers, and then runs the
        /// same setup sequence as OnUpdateDeviceModelList. Text built from resources while messages
        /// are handled is then produced in the new language.
        /// </summary>
        private async void LanguageChanged(object sender, LanguageType e)
        {
            UpdateNoRecordDisplayText();
            BaseViewModel.FirstAbnormal = null;
            BaseViewModel.SecondAbnormal = null;
            BaseViewModel.FirstMonitorInfo = null;
            BaseViewModel.IsShowThirdAbnormal = false;
            // The selection is cleared before InitProgram runs, so media_error messages that
            // arrive in between are ignored by their handler until a program is selected again.
            _selectedPrograms.Clear();
            // ToList takes a snapshot, because the awaits in the next loop give other handlers a
            // chance to run while the list is being walked.
            foreach (var device in _deviceModelList.ToList())
            {
                ErrorInfoWebSocketRegistration.UnregisterGroupDeviceCard(device.Sn, WsHandlerTag);
            }

            foreach (DeviceModel deviceModel in _deviceModelList.ToList())
            {
                // The capability flag is re-read from the device config for every tracked device,
                // even one no longer logged in. Subscriptions are rebuilt only for devices whose
                // status is still OnlineLogged.
                RefreshWebSocketSupportByPrecheck(deviceModel);
                //除了Init InitDeviceSubscribes InitProgramSubscribes ，别的默认的不要动
                if (deviceModel.Status == DeviceStatus.OnlineLogged)
                {
                    // InitProgram is awaited before any subscription, so _selectedPrograms holds
                    // an entry before the media_error handler can check a report against it.
                    await InitProgram(deviceModel);
                    SupscribeMediaError(deviceModel);
                    SupscribeMediaSuccess(deviceModel);
                    InitDeviceSubscribes(deviceModel);
                    InitProgramSubscribes(deviceModel);
                }
            }
        }

        /// <summary>PRECHECK 的 SFConfig 只用于预填能力标志。WS 推送只允许「升高」能力，禁止降回 false，
        /// 否则会与 <see cref="UpdateSupportWebSocketByDeviceSnapshot"/> 的「支持 WS」顶栏语义冲突，出现：右侧仍出数据而顶部「当前设备不支持监控」。</summary>
        private void RefreshWebSocketSupportByPrecheck(DeviceModel deviceModel)
        {
            if (string.IsNullOrEmpty(deviceModel?.Sn))
                return;
            // A device without SFConfig or ConfigInfo is recorded as not supporting WebSocket. The
            // assignment overwrites any earlier value for the same serial number.
            _websocketSupportBySn[deviceModel.Sn] = deviceModel.SFConfig?.ConfigInfo?.IsSupportWebsocket ?? false;
            UpdateSupportWebSocketByDeviceSnapshot();
        }

        /// <summary>
        /// Each topic handler calls this only after its payload deserializes with non-null data.
        /// Receiving any monitored topic therefore marks that device as supporting WebSocket.
        /// </summary>
        private void MarkWebSocketSupportedByEvidence(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return;
            _websocketSupportBySn[sn] = true;
            UpdateSupportWebSocketByDeviceSnapshot();
        }

        /// <summary>开机或未完成 WS 握手时，各设备能力可能均为 false，若直接套用「全部为 false → 不支持」会误显示整块禁用；
        /// 因此在**尚无**针对在线设备的能力字典项时视为「尚未判定完成」，仍展示监控区。
        /// 仅当**已经有**至少一条 per-device 判定且全部为 false 时，才认为监控不可用（例如 WS#error）。</summary>
        private void UpdateSupportWebSocketByDeviceSnapshot()
        {
            // Worked cases: an empty map gives true; {A:false, B:true} gives true; {A:false} gives
            // false. Through the setter, a change in this value also switches NoRecordDisplayText
            // between the resource text and "--".
            IsSupportWebsocket = _websocketSupportBySn.Count == 0 || _websocketSupportBySn.Values.Any(x => x);
        }

        private void UpdateNoRecordDisplayText()
        {
            // With no support the placeholder is "--". Otherwise it is the localized monitoring
            // tip, looked up again on each call so that a language change takes effect.
            NoRecordDisplayText = IsSupportWebsocket
                ? Helper.ResourceDictionaryManager.GetResource("MonitoringErrorTip")
                : "--";
        }
        /// <summary>
        /// Removes only this device's program abnormality group, then rebuilds the first, second
        /// and "more" summary from the groups that remain for other devices. For example, three
        /// remaining abnormalities fill both slots and show the third indicator, and none leaves
        /// all three reset.
        /// </summary>
        public void ClearErrorInfo(DeviceModel deviceModel)
        {
            BaseViewModel.FirstAbnormal = null;
            BaseViewModel.SecondAbnormal = null;
            BaseViewModel.IsShowThirdAbnormal = false;
            var programAbnormalInfo = BaseViewModel.ProgramAbnormalInfos.FirstOrDefault(x => x.Sn == deviceModel.Sn);
            if (programAbnormalInfo != null)
                BaseViewModel.ProgramAbnormalInfos.Remove(programAbnormalInfo);
            List<ProgramAbnormalMode> programAbnormals = BaseViewModel.ProgramAbnormalInfos.SelectMany(x => x.ProgramAbnormalModes).ToList();
            if (programAbnormals.Count >= 1)
                BaseViewModel.FirstAbnormal = programAbnormals[0];
            if (programAbnormals.Count >= 2)
                BaseViewModel.SecondAbnormal = programAbnormals[1];
            if (programAbnormals.Count >= 3)
                BaseViewModel.IsShowThirdAbnormal = true;
        }

        /// <summary>
        /// Serializes InitProgram callbacks while they clear and refill a device's cached program
        /// list.
        /// </summary>
        private readonly object _initProgramLockObj = new object();
        /// <summary>
        /// Taken by both the media_error and media_success handlers, so adding and removing program
        /// abnormalities for a device never interleave.
        /// </summary>
        private readonly object _errorLockObj = new object();

        /// <summary>
        /// Registers six hardware and network topics for one device. Each handler compares the
        /// topic string to the enum name, decodes the bytes as UTF-8 JSON into WSMessage of the
        /// topic's type, and on non-null data marks WebSocket support, builds one MonitorInfo per
        /// topic type and passes it to AddOrUpdate. The lambdas capture deviceModel and do not use
        /// the sn parameter.
        /// </summary>
        public void InitDeviceSubscribes(DeviceModel deviceModel)
        {
            //webWosocket 订阅show_fpga_info消息 监控主板FPGA状态消息
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.monitor_fpga_status, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_fpga_status.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WSFpgaState>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug("收到消息:" + msg.ToString());
                    var tData = msg.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug("收到消息:" + tData.ToString());
                        var monitorInfo = new MonitorInfo();
                        monitorInfo.WarnInfoType = WarnInfoEnum.FPGA_Load_Status_On_SendingCard;
                        // A true FPGA load state is Normal; false is raised as HightError with an
                        // empty value.
                        monitorInfo.State = tData.State ? StateEnum.Normal : StateEnum.HightError;
                        monitorInfo.Value = string.Empty;
                        AddOrUpdate(deviceModel, monitorInfo);
                    }
                }
            }, WsHandlerTag);
            //webWosocket 订阅monitor_memory_info消息 监控内存信息
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.monitor_memory_info, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_memory_info.ToString())
                {
                    try
                    {
                        var retStr = System.Text.Encoding.UTF8.GetString(data.ToArray());
                        NLogHelper.LogDebug("收到消息:" + retStr);
                        var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WSMemoryInfo>>(System.Text.Encoding.UTF8.GetString(data.Span));
                        NLogHelper.LogDebug("收到消息:" + msg?.ToString());
                        var tData = msg?.data;
                        if (tData != null)
                        {
                            MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                            // Percentage used is 100 minus the percentage available. For example,
                            // 1000 available of 3000 total gives 100000 / 3000 = 33 (the result is
                            // stored as a whole number), so 67 is stored.
                            long memory = 100 - (tData.MemoryUsage.AvailableMemory * 100 / tData.MemoryUsage.TotalMemory);
                            NLogHelper.LogDebug("收到消息:" + tData.ToString());
                            var monitorInfo = new MonitorInfo();
                            monitorInfo.Value = $"{memory}";
                            monitorInfo.WarnInfoType = WarnInfoEnum.Memory;
                            monitorInfo.Unit = "%";
                            // Only usage strictly above 95 raises an alarm; 95 itself stays
                            // Normal, and a Normal reading removes any existing memory entry.
                            monitorInfo.State = memory > 95 ? StateEnum.HightError : StateEnum.Normal;
                            AddOrUpdate(deviceModel, monitorInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while decoding or computing this topic is logged here and
                        // does not reach the WebSocket dispatcher. The other handlers in this
                        // method have no such guard.
                        NLogHelper.LogError("订阅主题monitor_memory_info异常", ex);
                    }
                }
            }, WsHandlerTag);
            //webWosocket 订阅monitor_cpu_temperature消息 监控cpu芯片温度
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.monitor_cpu_temperature, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_cpu_temperature.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WsCpuTemperature>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug("收到消息:monitor_cpu_temperature" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        var monitorInfo = new MonitorInfo();
                        monitorInfo.Value = $"{tData.Value}";
                        monitorInfo.WarnInfoType = WarnInfoEnum.CPUChipTemp;
                        monitorInfo.Unit = "℃";
                        monitorInfo.State = StateEnum.Normal;
                        // Range bounds are exclusive for alarms. With First 0 and Last 85, a
                        // reading of 90 is HightError, -5 is LowerError, and 85 stays Normal.
                        if (tData.Value > tData.Range.Last)
                            monitorInfo.State = StateEnum.HightError;
                        else if (tData.Value < tData.Range.First)
                            monitorInfo.State = StateEnum.LowerError;
                        AddOrUpdate(deviceModel, monitorInfo);
                    }
                }
            }, WsHandlerTag);
            //webWosocket 订阅monitor_board_temperature消息 监控主板温度
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.monitor_board_temperature, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_board_temperature.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WsCpuTemperature>>(System.Text.Encoding.UTF8.GetString(data.ToArray()));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug("收到消息monitor_board_temperature:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        var monitorInfo = new MonitorInfo();
                        monitorInfo.Value = $"{tData.Value}";
                        monitorInfo.WarnInfoType = WarnInfoEnum.MainboardTemp;
                        monitorInfo.Unit = "℃";
                        monitorInfo.State = StateEnum.Normal;
                        // Same rule as the CPU temperature handler, applied to the mainboard
                        // reading with its own range.
                        if (tData.Value > tData.Range.Last)
                            monitorInfo.State = StateEnum.HightError;
                        else if (tData.Value < tData.Range.First)
                            monitorInfo.State = StateEnum.LowerError;
                        AddOrUpdate(deviceModel, monitorInfo);
                    }
                }
            }, WsHandlerTag);
            //webWosocket 订阅devive_out_port_net内容状态
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.devive_out_port_net, true, (topic, sn, data) =>
            {
                // Starts as null. The string concatenation below treats null as empty, and null
                // also marks that no port was abnormal.
                string? str = null;
                if (topic == MessageTopic.devive_out_port_net.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<List<PortInfo>>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug("收到消息devive_out_port_net:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        // An empty port list changes nothing, so an earlier cable alarm stays on
                        // screen until a non-empty list arrives.
                        if (tData.Count > 0)
                        {
                            foreach (var item in tData)
                            {
                                if (item.IsAbnormality)
                                {
                                    // Port numbers are shown 1-based, each followed by a
                                    // separator. Ports with Index 0 and 2 abnormal build "P1、P3、".
                                    str += $"P{item.Index + 1}";
                                    str += "、";
                                }
                            }

                            if (str != null && !string.IsNullOrWhiteSpace(str))
                            {
                                // Drops the trailing separator, so "P1、P3、" becomes "P1、P3".
                                str = str.Substring(0, str.Length - 1);

                                var monitorInfo = new MonitorInfo();
                                monitorInfo.Value = str;
                                monitorInfo.WarnInfoType = WarnInfoEnum.NetworkCableDisconnect;
                                monitorInfo.Unit = "";
                                monitorInfo.State = StateEnum.Warn;
                                AddOrUpdate(deviceModel, monitorInfo);
                            }
                            else
                            {
                                // A Normal entry makes AddOrUpdate remove any existing cable alarm
                                // for this device.
                                var monitorInfo = new MonitorInfo();
                                monitorInfo.WarnInfoType = WarnInfoEnum.NetworkCableDisconnect;
                                monitorInfo.Unit = "";
                                monitorInfo.State = StateEnum.Normal;
                                AddOrUpdate(deviceModel, monitorInfo);
                            }
                        }
                    }
                }
            }, WsHandlerTag);
            //webWosocket 订阅monitor_fan_speed内容
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.monitor_fan_speed, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_fan_speed.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WSFanSpeed>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug("收到消息monitor_fan_speed:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        var monitorInfo = new MonitorInfo();
                        monitorInfo.Value = $"{tData.Value}";
                        monitorInfo.WarnInfoType = WarnInfoEnum.ChassisFan;
                        monitorInfo.Unit = "r/m";
                        // Only the device's abnormality flag decides the state; the speed value is
                        // shown but not compared with any threshold.
                        monitorInfo.State = tData.IsAbnormality ? StateEnum.HightError : StateEnum.Normal;
                        AddOrUpdate(deviceModel, monitorInfo);
                    }
                }
            }, WsHandlerTag);
        }

        /// <summary>
        /// Renumbers the device's remaining entries 1, 2, 3… in list order after an entry is
        /// removed, so the displayed indexes have no gaps.
        /// </summary>
        private void SetMonitorIndex(MonitorDeviceInfo currentMonitorDeviceInfo)
        {
            int index = 1;
            currentMonitorDeviceInfo?.MonitorInfos.ToList().ForEach(r => { r.Index = index++; });
        }

        public void InitProgramSubscribes(DeviceModel deviceModel)
        {
            //webWosocket 订阅play_event内容
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.play_event, false, async (topic, sn, data) =>
            {
                if (topic == MessageTopic.play_event.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<WSPlayEvent>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        // PlayType 2 clears the selection to null and removes this device's error
                        // group, but only if the device already has a selection entry.
                        if (tData.PlayType == 2)
                        {
                            if (_selectedPrograms.ContainsKey(deviceModel.Sn))
                            {
                                _selectedPrograms[deviceModel.Sn] = null;
                                ClearErrorInfo(deviceModel);
                            }
                        }
                        else if (tData.PlayType == 0 || tData.PlayType == 1)
                        {
                            NLogHelper.LogDebug("收到消息play_event:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                            List<ProgramMode> programs;
                            if (_programs.ContainsKey(deviceModel.Sn))
                                programs = _programs[deviceModel.Sn];
                            else
                            {
                                programs = new List<ProgramMode>();
                                _programs.Add(deviceModel.Sn, programs);
                            }

                            // A program Id that is not in the cached list means the device's
                            // program list has changed.
                            ProgramMode program = programs.FirstOrDefault(r => r.Id == tData.Id);
                            //节目列表更新
                            if (program == null)
                            {
                                // The device program list is refreshed only if the device is still
                                // logged in. The error group is then cleared, and InitProgram
                                // fetches the list again and picks a new selection.
                                if (deviceModel.Status == DeviceStatus.OnlineLogged)
                                    await DeviceProgramManager.Instance.UpdateDeviceProgramList(deviceModel);
                                ClearErrorInfo(deviceModel);
                                await InitProgram(deviceModel);
                            }
                            else
                            {
                                // A known program replaces the selection only when the device
                                // already has an entry and it is a different object. Errors tied
                                // to the old program are then removed from the card.
                                if (_selectedPrograms.ContainsKey(deviceModel.Sn) && _selectedPrograms[deviceModel.Sn] != program)
                                {
                                    _selectedPrograms[deviceModel.Sn] = program;
                                    ClearErrorInfo(deviceModel);
                                }
                            }
                        }
                    }
                }
            }, WsHandlerTag);
        }

        /// <summary>
        /// Ensures the device has a cached program list, then asks DeviceProgramManager for the
        /// program list and turns the callback into an awaitable result. The task completes when
        /// the callback runs: true after a successful rebuild, false for another device's reply, a
        /// non-zero code or missing program data. TrySetResult keeps the first outcome if the
        /// callback fires more than once.
        /// </summary>
        public async Task<bool> InitProgram(DeviceModel deviceModel)
        {
            List<ProgramMode> programs;
            if (_programs.ContainsKey(deviceModel.Sn))
                programs = _programs[deviceModel.Sn];
            else
            {
                programs = new List<ProgramMode>();
                _programs.Add(deviceModel.Sn, programs);
            }
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            DeviceProgramManager.Instance.GetDeviceProgramList(result =>
            {
                // A reply whose Sn differs from the requested device is ignored and reported as
                // false, so one device's programs are never stored under another device's key.
                if (deviceModel != null && result.Sn != deviceModel.Sn)
                {
                    //如果切换异步处理
                    tcs.TrySetResult(false);
                    return;
                };

                if (result.Code == 0)
                {
                    lock (_initProgramLockObj)
                    {
                        // The same list object is cleared and refilled rather than replaced, so
                        // other code that already holds a reference to it sees the new programs.
                        // The list is cleared before the data check, so a reply without program
                        // data leaves it empty.
                        if (programs.Count > 0)
                        {
                            programs.Clear();
                        }

                        if (result?.Data?.programInfos == null)
                        {
                            tcs.TrySetResult(false);
                            return;
                        }

                        foreach (ProgramInfo programInfo in result.Data.programInfos)
                        {
                            ProgramMode program = new ProgramMode();
                            if (programInfo.programBaseInfo != null)
                            {
                                program.Duration = programInfo.programBaseInfo.duration;
                                program.IsSchedule = programInfo.programBaseInfo.isSchedule;
                            }
                            program.ProgramName = programInfo.name;
                            // A status code of 1 marks the program as both selected and playing.
                            // Any other code leaves both flags false.
                            program.IsSelected = programInfo.statusCode == 1;
                            program.IsPlaying = programInfo.statusCode == 1;
                            program.StatusCode = programInfo.statusCode;
                            program.identifier = programInfo.identifier;
                            program.Id = programInfo.id;
                            programs.Add(program);
                        }
                        if (programs.Count > 0)
                        {
                            // The selection becomes the first playing program, or the first
                            // program when none is playing. An empty list leaves any existing
                            // selection unchanged.
                            var playProgram = programs.FirstOrDefault(r => r.IsPlaying);
                            if (deviceModel != null)
                            {
                                if (playProgram == null)
                                {
                                    if (_selectedPrograms.ContainsKey(deviceModel.Sn))
                                        _selectedPrograms[deviceModel.Sn] = programs[0];
                                    else
                                        _selectedPrograms.Add(deviceModel.Sn, programs[0]);
                                }
                                else
                                {
                                    if (_selectedPrograms.ContainsKey(deviceModel.Sn))
                                        _selectedPrograms[deviceModel.Sn] = playProgram;
                                    else
                                        _selectedPrograms.Add(deviceModel.Sn, playProgram);
                                }
                            }
                        }
                        tcs.TrySetResult(true);
                    }
                     
                }
                else
                {
                    tcs.TrySetResult(false);
                }
            }, deviceModel, DeviceProgramManager.Instance.GetCompleteParamInfoReq);

            return await tcs.Task;
        }

        /// <summary>
        /// Selected program per device serial number. The value can be null after a PlayType 2 play
        /// event, and media_error reports are accepted only for this program's Id.
        /// </summary>
        private readonly Dictionary<string, ProgramMode> _selectedPrograms = new Dictionary<string, ProgramMode>();
        /// <summary>
        /// Cached program list per device serial number. Entries are created on first use and are
        /// never removed by the code here.
        /// </summary>
        private readonly Dictionary<string, List<ProgramMode>> _programs = new Dictionary<string, List<ProgramMode>>();
        /// <summary>
        /// Only devices that were online and logged in at the last list update. Unregistration and
        /// language rebuilds walk this list.
        /// </summary>
        private readonly List<DeviceModel> _deviceModelList = new List<DeviceModel>();

        /// <summary>
        /// Per-device WebSocket capability, filled from the config precheck and set to true by any
        /// decoded push. It is emptied on every device-set change, and its contents drive
        /// IsSupportWebsocket.
        /// </summary>
        private readonly Dictionary<string, bool> _websocketSupportBySn = new Dictionary<string, bool>();
        private void SupscribeMediaSuccess(DeviceModel deviceModel)
        {
            // Handles media recovery. Each reported item removes matching abnormalities, where a
            // match means the same device, the same MediaId, and a MediaType name equal to the
            // reported ErrType string. The summary icons are then recomputed.
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.media_success, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.media_success.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<List<WSWidgetErrInfo>>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug($"收到消息media_success {deviceModel.Sn}:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        // An empty report is logged and skipped; it removes nothing.
                        if (tData.Count == 0)
                        {
                            NLogHelper.LogInfo($"websocket 节目异常上报数据长度为0");
                            return;
                        }
                        lock (_errorLockObj)
                        {
                            try
                            {
                                foreach (var item in tData)
                                {
                                    // Only the first match is removed from the flat
                                    // ProgramAbnormals list. RemoveAll below clears every match
                                    // from the device's group.
                                    var abnormal = BaseViewModel.ProgramAbnormals.FirstOrDefault(x => x.Sn == deviceModel.Sn && x.MediaId == item.MediaId && x.MediaType.ToString() == item.ErrType);
                                    if (abnormal != null)
                                        BaseViewModel.ProgramAbnormals.Remove(abnormal);
                                    var programAbnormalInfo = BaseViewModel.ProgramAbnormalInfos.FirstOrDefault(x => x.Sn == deviceModel.Sn);
                                    if (programAbnormalInfo != null)
                                    {
                                        // Once a device's group has no abnormalities left, the
                                        // group itself is removed, so empty groups are never
                                        // displayed.
                                        programAbnormalInfo.ProgramAbnormalModes.RemoveAll(x => x.MediaId == item.MediaId && x.MediaType.ToString() == item.ErrType);
                                        if (programAbnormalInfo.ProgramAbnormalModes.Count == 0)
                                            BaseViewModel.ProgramAbnormalInfos.Remove(programAbnormalInfo);
                                    }
                                }

                                // Recomputes the summary from all devices' groups after every item
                                // has been processed.
                                SetIconInfo();
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError($"SupscribeMediaSuccess处理错误", ex);
                            }
                        }
                    }
                }
            }, WsHandlerTag);
        }

        /// <summary>
        /// 订阅节目异常
        /// </summary>
        /// <param name="deviceModel"></param>
        private void SupscribeMediaError(DeviceModel deviceModel)
        {
            // Replaces the device's program abnormality group with the contents of each
            // media_error report, mapping each error code to a media type and localized texts,
            // then refreshes the summary icons.
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.Sn, MessageTopic.media_error, true, (topic, sn, data) =>
            {
                if (topic == MessageTopic.media_error.ToString())
                {
                    var msg = Helper.iJsonConvert.DeserializeObject<WSMessage<List<WSWidgetErrInfo>>>(System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{msg}");
                    var tData = msg?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence(deviceModel.Sn);
                        NLogHelper.LogDebug($"收到消息media_error {deviceModel.Sn}:" + Helper.iJsonConvert.SerializeObject(tData, Formatting.Indented));
                        if (tData.Count == 0)
                        {
                            NLogHelper.LogInfo($"websocket 节目异常上报数据长度为0");
                            return;
                        }

                        // Reports are accepted only when the device has a selected program and the
                        // first item's ProgramId equals that program's Id. Errors from other
                        // programs, or from before a selection exists, are dropped.
                        if (_selectedPrograms.ContainsKey(deviceModel.Sn))
                        {
                            if (_selectedPrograms[deviceModel.Sn]?.Id != tData.FirstOrDefault()?.ProgramId)
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }

                        // The number is 1-based and counts items in report order, so a three-item
                        // report numbers them 1, 2 and 3.
                        int index = 0;
                        lock (_errorLockObj)
                        {
                            try
                            {
                                // The flat ProgramAbnormals list is cleared for every device, not
                                // just this one, so it ends up holding only the latest report. The
                                // per-device groups keep the other devices' entries.
                                BaseViewModel.ProgramAbnormals.Clear();
                                var programAbnormalInfo = BaseViewModel.ProgramAbnormalInfos.FirstOrDefault(x => x.Sn == deviceModel.Sn);
                                if (programAbnormalInfo != null)
                                    BaseViewModel.ProgramAbnormalInfos.Remove(programAbnormalInfo);
                                // Built as a new object, so the report replaces this device's
                                // group rather than merging into it. The program name comes from
                                // the cached list by the report's ProgramId.
                                programAbnormalInfo = new ProgramAbnormalInfo();
                                programAbnormalInfo.DeviceName = deviceModel.AliasName;
                                programAbnormalInfo.Sn = deviceModel.Sn;
                                if (_programs.ContainsKey(deviceModel.Sn))
                                {
                                    var program = _programs[deviceModel.Sn]?.FirstOrDefault(x => x.Id == tData.FirstOrDefault()?.ProgramId);
                                    programAbnormalInfo.ProgramName = program?.ProgramName;
                                }
                                programAbnormalInfo.Sn = deviceModel.Sn;
                                var oldProgramAbnormalInfo = BaseViewModel.ProgramAbnormalInfos.FirstOrDefault(x => x.Sn == deviceModel.Sn);
                                if (oldProgramAbnormalInfo != null)
                                    BaseViewModel.ProgramAbnormalInfos.Remove(oldProgramAbnormalInfo);
                                if (!BaseViewModel.ProgramAbnormalInfos.Contains(programAbnormalInfo))
                                    BaseViewModel.ProgramAbnormalInfos.Add(programAbnormalInfo);
                                foreach (var item in tData)
                                {
                                    index++;
                                    var programAbnormal = new ProgramAbnormalMode();
                                    // Both State and ErrorCode take the reported error code. Each
                                    // entry goes into both the flat list and the device's group.
                                    programAbnormal.Number = index;
                                    programAbnormal.PageName = item.PageName;
                                    programAbnormal.State = item.ErrorCode;
                                    programAbnormal.ErrorCode = item.ErrorCode;
                                    programAbnormal.PageId = item.PageId;
                                    programAbnormal.MediaId = item.MediaId;
                                    programAbnormal.Sn = deviceModel.Sn;
                                    BaseViewModel.ProgramAbnormals.Add(programAbnormal);
                                    programAbnormalInfo.ProgramAbnormalModes.Add(programAbnormal);
                                    // Error codes 0–17 each choose a detail text, a media type and
                                    // a type label. Any other code leaves those three at their
                                    // defaults, but the entry is still added and counted.
                                    switch (item.ErrorCode)
                                    {
                                        case 0:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo0");
                                            programAbnormal.MediaType = MediaTypeEnum.HDMI;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_HDMIIN");
                                            break;
                                        case 1:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo1");
                                            programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_DataBase");
                                            break;
                                        case 2:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo2");
                                            programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_DataBase");
                                            break;
                                        case 3:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo3");
                                            programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_STREAM_VIDEO");
                                            break;
                                        case 4:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo4");
                                            programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_STREAM_VIDEO");
                                            break;
                                        case 5:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo5");
                                            programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_STREAM_VIDEO");
                                            break;
                                        case 6:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo6");
                                            programAbnormal.MediaType = MediaTypeEnum.HTML;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_Html");
                                            break;
                                        case 7:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo7");
                                            programAbnormal.MediaType = MediaTypeEnum.HTML;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_Html");
                                            break;
                                        case 8:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo8");
                                            programAbnormal.MediaType = MediaTypeEnum.HTML;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_Html");
                                            break;
                                        case 9:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo9");
                                            programAbnormal.MediaType = MediaTypeEnum.SIMPLE_WEATHER;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_weather");
                                            break;
                                        case 10:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo10");
                                            programAbnormal.MediaType = MediaTypeEnum.SIMPLE_WEATHER;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_weather");
                                            break;
                                        case 11:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo11");
                                            programAbnormal.MediaType = MediaTypeEnum.RT_MEDIA;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_RT_MEDIA");
                                            break;
                                        case 12:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo12");
                                            programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_DataBase");
                                            break;
                                        case 13:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo13");
                                            programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_DataBase");
                                            break;
                                        case 14:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo14");
                                            programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_STREAM_VIDEO");
                                            break;
                                        case 15:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo15");
                                            programAbnormal.MediaType = MediaTypeEnum.HTML;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_Html");
                                            break;
                                        case 16:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo16");
                                            programAbnormal.MediaType = MediaTypeEnum.SIMPLE_RSS;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_RSS");
                                            break;
                                        case 17:
                                            programAbnormal.AbnormalDetailStr = Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo17");
                                            programAbnormal.MediaType = MediaTypeEnum.SIMPLE_RSS;
                                            programAbnormal.AbnormalTypeStr = Helper.ResourceDictionaryManager.GetResource("PlayList_Edit_RSS");
                                            break;
                                    }
                                }

                                // Called inside the lock, so the summary reflects the group just
                                // written before a media_success handler can change it.
                                SetIconInfo();
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError($"SupscribeMediaError处理错误", ex);
                            }
                        }
                    }
                }
            }, WsHandlerTag);
        }

        /// <summary>
        /// Flattens every device's abnormalities in group order. The first two fill the icon slots,
        /// and a third or later entry only turns on the "more" indicator. For example, four entries
        /// give slots 1 and 2 plus the indicator, and zero entries clear everything.
        /// </summary>
        private void SetIconInfo()
        {
            List<ProgramAbnormalMode> programAbnormals = BaseViewModel.ProgramAbnormalInfos.SelectMany(x => x.ProgramAbnormalModes).ToList();
            if (programAbnormals.Count == 1)
            {
                BaseViewModel.FirstAbnormal = programAbnormals[0];
                BaseViewModel.SecondAbnormal = null;
                BaseViewModel.IsShowThirdAbnormal = false;
            }
            else if (programAbnormals.Count == 2)
            {
                BaseViewModel.FirstAbnormal = programAbnormals[0];
                BaseViewModel.SecondAbnormal = programAbnormals[1];
                BaseViewModel.IsShowThirdAbnormal = false;
            }
            else if (programAbnormals.Count >= 3)
            {
                BaseViewModel.FirstAbnormal = programAbnormals[0];
                BaseViewModel.SecondAbnormal = programAbnormals[1];
                BaseViewModel.IsShowThirdAbnormal = true;
            }
            else
            {
                BaseViewModel.FirstAbnormal = null;
                BaseViewModel.SecondAbnormal = null;
                BaseViewModel.IsShowThirdAbnormal = false;
            }
        }


        /// <summary>
        /// Merges one monitor reading into the device's entry in MonitorDeviceInfos. A non-Normal
        /// reading is added, or replaces the existing reading of the same type while keeping its
        /// index. A Normal reading removes that type. The device entry is then shown or hidden
        /// depending on whether any readings remain.
        /// </summary>
        private void AddOrUpdate(DeviceModel deviceModel, MonitorInfo info)
        {
            MonitorDeviceInfo currentMonitorDeviceInfo = BaseViewModel.MonitorDeviceInfos.FirstOrDefault(x => x.Sn == deviceModel.Sn);
            // A new device entry is created but added to the collection only further down, and
            // only if it ends up with at least one reading. A Normal reading for an unseen device
            // therefore leaves no trace.
            if (currentMonitorDeviceInfo == null)
            {
                currentMonitorDeviceInfo = new MonitorDeviceInfo();
                currentMonitorDeviceInfo.Sn = deviceModel.Sn;
            }
            if (currentMonitorDeviceInfo != null && deviceModel != null)
            {
                currentMonitorDeviceInfo.CurrentDateTime = DateTime.Now;
                currentMonitorDeviceInfo.DeviceName = deviceModel.AliasName;
                int index = 1;
                if (currentMonitorDeviceInfo.MonitorInfos.Count > 0)
                {
                    // New alarm types get the next index after the current highest. Entries with
                    // indexes 1 and 3 give 4, not 2.
                    index = currentMonitorDeviceInfo.MonitorInfos.Max(r => r.Index) + 1;
                }
                var model = currentMonitorDeviceInfo.MonitorInfos.FirstOrDefault(r => r.WarnInfoType == info.WarnInfoType);
                if (info.State != StateEnum.Normal)
                {
                    if (model == null)
                    {
                        info.Index = index;
                        if (!currentMonitorDeviceInfo.MonitorInfos.Contains(info))
                            currentMonitorDeviceInfo.MonitorInfos.Add(info);
                    }
                    else
                    {
                        // Replacing keeps the old index but removes the old object and adds the
                        // new one at the end, so the list order can differ from the index order.
                        info.Index = model.Index;
                        if (currentMonitorDeviceInfo.MonitorInfos.Contains(model))
                            currentMonitorDeviceInfo.MonitorInfos.Remove(model);
                        if (!currentMonitorDeviceInfo.MonitorInfos.Contains(info))
                            currentMonitorDeviceInfo.MonitorInfos.Add(info);
                    }
                }
                else
                {
                    // Clearing an alarm removes it and renumbers the rest. For example, Memory 1,
                    // CPU 2 and Fan 3 become CPU 1 and Fan 2 after Memory returns to Normal.
                    if (model != null)
                    {
                        if (currentMonitorDeviceInfo.MonitorInfos.Contains(model))
                            currentMonitorDeviceInfo.MonitorInfos.Remove(model);
                        SetMonitorIndex(currentMonitorDeviceInfo);
                    }
                }
                // FirstMonitorInfo follows the device that was updated last, not a fixed device.
                if (currentMonitorDeviceInfo.MonitorInfos.Count > 0)
                {
                    if (!BaseViewModel.MonitorDeviceInfos.Contains(currentMonitorDeviceInfo))
                        BaseViewModel.MonitorDeviceInfos.Add(currentMonitorDeviceInfo);
                    BaseViewModel.FirstMonitorInfo = currentMonitorDeviceInfo.MonitorInfos.FirstOrDefault();
                }
                else
                {
                    if (BaseViewModel.MonitorDeviceInfos.Contains(currentMonitorDeviceInfo))
                        BaseViewModel.MonitorDeviceInfos.Remove(currentMonitorDeviceInfo);
                    // FirstMonitorInfo is cleared only when no device has any readings left;
                    // otherwise it keeps its previous value.
                    if (!BaseViewModel.MonitorDeviceInfos.SelectMany(x => x.MonitorInfos).Any())
                        BaseViewModel.FirstMonitorInfo = null;
                }
            }
        }

        /// <summary>
        /// Collects serial numbers of online, logged-in devices with ordinal comparison. Devices
        /// with empty serial numbers are skipped, duplicates collapse into one, and null input
        /// gives an empty set.
        /// </summary>
        private static HashSet<string> GetOnlineLoggedSnSet(IEnumerable<DeviceModel> devices)
        {
            if (devices == null)
                return new HashSet<string>(StringComparer.Ordinal);
            return devices
                .Where(d => d.Status == DeviceStatus.OnlineLogged && !string.IsNullOrEmpty(d.Sn))
                .Select(d => d.Sn)
                .ToHashSet(StringComparer.Ordinal);
        }

        /// <summary>
        /// Rebuilds the card only when the set of online, logged-in serial numbers changes. Other
        /// changes to the list, such as a renamed device or a device that is not online, are
        /// ignored. On a change it unregisters the old handlers, clears all cached state and the
        /// shown collections, then sets up each online device in order.
        /// </summary>
        protected override async void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            var nextOnlineSns = GetOnlineLoggedSnSet(deviceModelList);
            var prevOnlineSns = GetOnlineLoggedSnSet(_deviceModelList);
            // Comparison is by serial number only. [A, B] replaced by [B, A] is unchanged, but [A]
            // to [A, B] triggers a rebuild.
            var setChanged = !prevOnlineSns.SetEquals(nextOnlineSns);
            if (!setChanged)
                return;

            BaseViewModel.FirstAbnormal = null;
            BaseViewModel.SecondAbnormal = null;
            BaseViewModel.FirstMonitorInfo = null;
            BaseViewModel.IsShowThirdAbnormal = false;

            // Uses the previous device list, before it is cleared below, so handlers for devices
            // that went offline are removed as well.
            foreach (var device in _deviceModelList.ToList())
            {
                ErrorInfoWebSocketRegistration.UnregisterGroupDeviceCard(device.Sn, WsHandlerTag);
            }

            _deviceModelList.Clear();
            _selectedPrograms.Clear();
            _websocketSupportBySn.Clear();
            // Set false before the per-device prechecks. If no device is online, the capability
            // map stays empty, no update runs, and the placeholder remains "--".
            IsSupportWebsocket = false;
            // The observable collections are cleared through the UI dispatcher, which keeps these
            // changes on the UI thread.
            Helper.TaskAsyncHelper.ToUiDispatcher(
                () =>
                {
                    BaseViewModel.MonitorDeviceInfos.Clear();
                    BaseViewModel.ProgramAbnormalInfos.Clear();
                },
                true,
                DispatcherPriority.Normal);
            if (deviceModelList != null && deviceModelList.Count > 0)
            {
                foreach (DeviceModel deviceModel in deviceModelList)
                {
                    //除了Init InitDeviceSubscribes InitProgramSubscribes ，别的默认的不要动
                    if (deviceModel.Status == DeviceStatus.OnlineLogged)
                    {
                        // Each online device is prechecked and tracked before its first await, so
                        // IsSupportWebsocket and _deviceModelList reflect it even while its
                        // program list is still loading.
                        RefreshWebSocketSupportByPrecheck(deviceModel);
                        _deviceModelList.Add(deviceModel);
                        // Devices are set up one at a time. A slow program-list reply for one
                        // device delays the subscriptions for every device after it.
                        await InitProgram(deviceModel);
                        SupscribeMediaError(deviceModel);
                        SupscribeMediaSuccess(deviceModel);
                        InitDeviceSubscribes(deviceModel);
                        InitProgramSubscribes(deviceModel);
                    }
                }
            }
        }

        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            // The details page for this card is the group screen-state view.
            return GroupMonitorHomeSettingDetailsViewType.GroupScreenState;
        }

        /// <summary>
        /// Removes this card's tagged handlers for every tracked device. The cached programs,
        /// selections and shown collections are kept.
        /// </summary>
        public override void OnUnLoad()
        {
            base.OnUnLoad();
            foreach (var device in _deviceModelList.ToList())
            {
                ErrorInfoWebSocketRegistration.UnregisterGroupDeviceCard(device.Sn, WsHandlerTag);
            }
        }

        /// <summary>
        /// Opens the group screen selection page with isGroup true and index 1. Nothing happens if
        /// the router is null.
        /// </summary>
        protected override void OnMoreClickAction(object obj)
        {
            RouterManager.Instance.ScreenSelectedGroupRouter?.NavigateTo(ScreenSelectedGroupRouterName.GroupScreenSelectedPage, new Dictionary<string, object>()
            {
                { "isGroup", true },
                { "index", 1 },
            });
        }
    }
}
