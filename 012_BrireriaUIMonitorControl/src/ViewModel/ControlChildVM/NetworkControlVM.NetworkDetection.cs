/*
 * Loads the device's network detection list into an editable, UI-bound collection, tracks whether
 * the user has changed it, and sends it back to the device. LoadNetworkDetectInfo asks
 * NetWorkService for the list. On success, GetNDValue rebuilds NetworkDetectInfoList on the
 * dispatcher and stores a deep-cloned baseline in NetworkDetectInfoListBack. CheckBtnEnable
 * compares the list with that baseline and checks per-row validation to enable the apply and add
 * buttons. SetNetDetectionInfo drops blank rows, converts the rest to NetworkConfig and sends
 * them, and refreshes the baseline on success. A confirmation dialog helper, a connection-type
 * check and the MemberValue holder sit alongside.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public partial class NetworkControlVM : AbsSettingControlViewModel
    {
        /// <summary>
        /// 获取网络检测信息
        /// </summary>
        private void LoadNetworkDetectInfo()
        {
            // Resets the spinner and error state before the request; IsDetectionLoading stays true
            // until the device callback runs.
            IsDetectionBtnRotating = false;
            IsDetectionError = false;
            IsDetectionLoading = true;

            // 发送消息到硬件
            NetWorkService.Instance.GetNetDetectionInfo((brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.NetworkDetection> result) =>
            {
                // Loading is cleared first, so the indicator stops whether the call succeeded or
                // failed.
                IsDetectionLoading = false;

                if (result != null && result.IsSuccess)
                {
                    IsDetectionError = false;
                    // Apply starts disabled after a fresh load; GetNDValue then recomputes it
                    // through CheckBtnEnable, and because the list equals the new baseline it
                    // stays off.
                    IsDetectionBtnEnabled = false;
                    NLogHelper.LogDebug($"获取网络检测成功");

                    if (result.Data != null)
                    {
                        GetNDValue(result.Data);
                    }
                }
                else
                {
                    // A null result also lands here; result?.Code is then null, so it gets the
                    // generic response-error message rather than the no-response one.
                    IsDetectionError = true;
                    NLogHelper.LogDebug($"获取网络检测失败");

                    // 处理错误
                    if (result?.Code == -1004)
                    {
                        // 设备操作失败,超时无响应
                        DetectionErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                    }
                    else
                    {
                        // 设备操作失败,返回错误码
                        DetectionErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                    }
                }
            });
        }

        /// <summary>
        /// 获取网络检测信息值
        /// </summary>
        private void GetNDValue(NetworkDetection nd)
        {
            // Invoke is synchronous and keeps the collection change on the UI thread, and the
            // backup copy below reads the list only after the rebuild has finished.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (NetworkDetectInfoList == null)
                {
                    NetworkDetectInfoList = new ObservableCollection<NetworkDetectInfo>();
                }

                // Clearing replaces the previous rows, so reloading never appends duplicates of
                // earlier results.
                NetworkDetectInfoList?.Clear();

                foreach (NetworkConfig networkConfig in nd.networkConfigs)
                {
                    // Index is read before Add, so numbering is one-based in device order: with
                    // zero rows the first gets Index 1, the next gets 2. Each row also gets a
                    // fresh UUID on every load.
                    NetworkDetectInfoList.Add(new NetworkDetectInfo()
                    {
                        Address = networkConfig.address,
                        Enable = networkConfig.enable,
                        Type = networkConfig.type,
                        IsDelete = false,
                        IsEdit = false,
                        IsURLEdit = false,
                        UUID = Guid.NewGuid(),
                        Index = NetworkDetectInfoList.Count + 1
                    });
                }

                // Second pass over the built rows: only type 0 rows become deletable and editable.
                // Type 2 rows show the localized CloudPlatform label in place of the device's
                // address, and SetNetDetectionInfo blanks that address again before sending.
                foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
                {
                    if (networkDetectInfo.Type == 0)
                    {
                        networkDetectInfo.IsDelete = true;
                        networkDetectInfo.IsEdit = true;
                    }
                    else if (networkDetectInfo.Type == 2)
                    {
                        networkDetectInfo.Address = ResourceDictionaryManager.GetResource("CloudPlatform");
                    }
                }

                NewRowIndex = -1; // 初始化新行索引，避免选中添加空行
            });

            // Deep clones keep the baseline independent, so edits to rows in NetworkDetectInfoList
            // do not also change what CheckUsingBtnEnable compares against.
            NetworkDetectInfoListBack = new ObservableCollection<NetworkDetectInfo>(
                NetworkDetectInfoList.Select(item => item.DeepClone()).ToList()
            );

            //检测添加及应用按钮的可用性
            CheckBtnEnable();
        }

        /// <summary>
        /// 设置网络检测信息
        /// </summary>
        private void SetNetDetectionInfo()
        {
            // The spinner is started and apply is disabled while the request is in flight, so the
            // same settings cannot be submitted twice.
            IsDetectionBtnRotating = true;
            IsDetectionBtnEnabled = false;

            NetworkDetection networkDetection = new NetworkDetection();
            // A separate copy is iterated so rows can be removed from NetworkDetectInfoList
            // without modifying the collection being enumerated, which would throw.
            ObservableCollection<NetworkDetectInfo> newObservable = new ObservableCollection<NetworkDetectInfo>();
            foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
            {
                newObservable.Add(networkDetectInfo);
            }


            foreach (NetworkDetectInfo networkDetectInfo in newObservable)
            {
                // Whitespace-only rows are removed from the editable list itself, not just left
                // out of the request, and adding is re-enabled because a slot has been freed.
                if (string.IsNullOrWhiteSpace(networkDetectInfo.Address))
                {
                    NetworkDetectInfoList.Remove(networkDetectInfo);
                    IsNDAddEnable = true;
                }
            }

            //设置值
            foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
            {
                // Only address, enable and type are sent, in list order; IsDelete, IsEdit, UUID
                // and Index are UI-only.
                networkDetection.networkConfigs.Add(new NetworkConfig()
                {
                    address = networkDetectInfo.Address,
                    enable = networkDetectInfo.Enable,
                    type = networkDetectInfo.Type
                });
            }

            // Type 2 rows hold the localized label rather than a real address, so an empty string
            // is sent instead. These NetworkConfig objects are new, so the on-screen rows keep
            // their label.
            foreach (var networkConfig in networkDetection.networkConfigs)
            {
                if (networkConfig.type == 2)
                {
                    networkConfig.address = "";
                }
            }

            // 发送消息到硬件
            NetWorkService.Instance.SetNetDetectionInfo(networkDetection, async (brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.NetworkDetection> result) =>
            {
                // The spinner stops on both outcomes.
                IsDetectionBtnRotating = false;

                if (result != null && result.IsSuccess)
                {
                    // The sent values become the new baseline, so later comparisons treat them as
                    // unchanged. Apply stays disabled from before the request until the next edit
                    // triggers CheckBtnEnable.
                    NetworkDetectInfoListBack = new ObservableCollection<NetworkDetectInfo>(
                        NetworkDetectInfoList.Select(item => item.DeepClone()).ToList()
                    );

                    NLogHelper.LogDebug($"设置网络检测成功");

                    //设备默认应用成功
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, ResourceDictionaryManager.GetResource("ScreenCtl_Detection") + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"));
                }
                else
                {
                    // On failure, apply is re-enabled so the user can retry the same edits. The
                    // baseline is untouched, so the list still counts as changed.
                    IsDetectionBtnEnabled = true;
                    NLogHelper.LogDebug($"设置网络检测失败");

                    // 处理特定错误码
                    if (result?.Code == -1004)
                    {
                        // 设备操作失败,超时无响应
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failed, ResourceDictionaryManager.GetResource("ScreenCtl_Detection") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                    }
                    else
                    {
                        // 设备操作失败,返回错误码
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failed, ResourceDictionaryManager.GetResource("ScreenCtl_Detection") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                    }
                }
            });
        }

        /// <summary>
        /// 检测添加与应用按钮的可用性
        /// </summary>
        public void CheckBtnEnable()
        {
            // Both checks read the same list and set separate flags, so the order between them
            // does not affect the result.
            CheckUsingBtnEnable();
            CheckAddBtnEnable();
        }

        /// <summary>
        /// 检测应用按钮的可用性
        /// </summary>
        private void CheckUsingBtnEnable()
        {
            // Apply is blocked while any row has a validation error, an empty address, or a URL
            // still being edited. Zip pairs rows by position with EqualsByAddressAndEnable, so
            // reordering counts as a change. Example: three rows against a two-row baseline makes
            // diffValue true from the count alone.
            bool validError = NetworkDetectInfoList.Any(item => item.ValidError || string.IsNullOrEmpty(item.Address) || item.IsURLEdit);
            bool diffValue = NetworkDetectInfoList.Count != NetworkDetectInfoListBack.Count ||
                 NetworkDetectInfoList.Zip(NetworkDetectInfoListBack, (a, b) => a.EqualsByAddressAndEnable(b)).Any(diff => !diff);

            // Apply is enabled only when nothing blocks it and at least one difference exists; an
            // unchanged list keeps it disabled.
            IsDetectionBtnEnabled = !validError && diffValue;
            NLogHelper.LogDebug($"更新网络检测应用可用性：{IsDetectionBtnEnabled}");
        }

        /// <summary>
        /// 检测添加开关可用性
        /// </summary>
        private void CheckAddBtnEnable()
        {
            bool validError = NetworkDetectInfoList.Any(item => item.ValidError || string.IsNullOrEmpty(item.Address) || item.IsURLEdit);
            // Only type 0 rows count toward the limit. With three type 0 rows the add button is
            // disabled, whatever the number of type 1 or 2 rows.
            bool addBtnEnable = NetworkDetectInfoList.Where(x => x.Type == 0).ToList().Count < 3;
            // Adding is also blocked by the same validation as apply, so a new row cannot be added
            // while another row is empty or invalid.
            IsNDAddEnable = addBtnEnable && !validError;
            NLogHelper.LogDebug($"更新网络检测添加可用性：{IsNDAddEnable}");
        }

        /// <summary>
        /// 通用的二次确认弹窗
        /// </summary>
        private void ShowDialogWindow(DialogType dialogType, string content = "", string contentTip = "", Action confirmCallback = null, Action cancelCallback = null)
        {
            DialogWindow dialogWindow = new DialogWindow(true);
            // If the window's DataContext is not a DialogBoxViewModel, nothing is shown and
            // neither callback ever runs.
            DialogBoxViewModel vm = dialogWindow.DataContext as DialogBoxViewModel;
            if (vm != null)
            {
                vm.SetDialogType(dialogType); // 设置弹窗类型
                // Empty content and tip fall back to the localized generic warning texts, so
                // callers may pass only the callbacks.
                if (string.IsNullOrEmpty(content))
                {
                    content = ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarning").ToString(); // 默认内容
                }

                if (string.IsNullOrEmpty(contentTip))
                {
                    contentTip = ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarningmsg").ToString(); // 提示内容
                }
                vm.Content = content;
                vm.ContentTip = contentTip;
                // The tip line is always made visible, since contentTip is never empty by this
                // point.
                vm.TipsVisibility = System.Windows.Visibility.Visible;
                // 设置取消按钮操作
                vm.CancelCallback = cancelCallback;
                // 设置确认按钮操作
                vm.ConfirmCallback = confirmCallback;
                // 显示窗口
                dialogWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 二次确认IP地址是否符合特定连接方式
        /// <para>0  局域网连接</para>
        /// <para>1  AP连接: 192.168.41/192.168.42</para> 
        /// <para>2  WIFI局域网连接</para>
        /// </summary>
        private bool IsSpecificConnection(int connectionType)
        {
            // The result stays false unless a branch matches, including when DeviceModel is not a
            // TreeDeviceItemModel.
            bool flag = false;
            // 指定连接方式
            if (DeviceModel is TreeDeviceItemModel deviceItemVM)
            {
                switch (connectionType)
                {
                    case 0:
                        // With IpBeans present, the entry whose ip equals the current address must
                        // have type ETH0. Without IpBeans, the only test is that the address
                        // equals lastIP.
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.ETH0)
                            {
                                NLogHelper.LogDebug("二次确认-有线-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-有线-设备回包IpBeans为空");
                            if (DeviceModel.IpAddress == lastIP)
                            {
                                flag = true;
                            }
                        }
                        break;

                    case 1:
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.AP)
                            {
                                NLogHelper.LogDebug("二次确认-AP-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-AP-设备回包IpBeans为空");
                            if (DeviceModel.IpAddress != lastIP && (DeviceModel.IpAddress.IndexOf("192.168.41") != -1 || DeviceModel.IpAddress.IndexOf("192.168.42") != -1))
                            {
                                flag = true;
                            }
                        }
                        break;

                    case 2:
                        // This is the complement of the AP fallback: the address must differ from
                        // lastIP and contain neither AP prefix, so a non-matching address never
                        // passes both type 1 and type 2 checks.
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.WLAN)
                            {
                                NLogHelper.LogDebug("二次确认-WIFI-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-WIFI-设备回包IpBeans为空");
                            if (DeviceModel.IpAddress != lastIP && DeviceModel.IpAddress.IndexOf("192.168.41") == -1 && DeviceModel.IpAddress.IndexOf("192.168.42") == -1)
                            {
                                flag = true;
                            }
                        }
                        break;

                    // Any other connection type never asks for confirmation.
                    default:
                        flag = false;
                        break;
                }
            }
            // The type and the outcome are logged on every call, including when DeviceModel is not
            // a TreeDeviceItemModel.
            NLogHelper.LogDebug($"当前连接类型：{connectionType}，是否二次确认：{flag}");
            return flag;
        }

        /// <summary>
        /// This field is static, so one value is shared by every NetworkControlVM instance.
        /// </summary>
        private static int _timersyscle = 5;
        
        
        /// <summary>
        /// Plain holder pairing a member name with an int and a string value. Its properties only
        /// read and write backing fields and raise no change notification, so bound views will not
        /// refresh on assignment.
        /// </summary>
        public class MemberValue
        {
            private string _member;
            private int _mvalue;
            private string _sValue;

            /// <summary>
            /// 成员
            /// </summary>
            public string Member
            {
                get
                {
                    return _member;
                }
                set
                {
                    _member = value;
                }
            }

            /// <summary>
            /// 对应的数值
            /// </summary>
            public int Mvalue
            {
                get
                {
                    return _mvalue;
                }
                set
                {
                    this._mvalue = value;
                }
            }

            /// <summary>
            /// 对应的字符串
            /// </summary>
            public string Svalue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                }
            }
        }

    }
}
