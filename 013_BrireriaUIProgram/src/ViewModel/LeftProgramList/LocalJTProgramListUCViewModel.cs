/*
 * Extends the local program list for JT programs: it loads only JT playlists, lets the user edit a
 * program's numeric JT ID through a number prompt, and shows which of ten partial-update slots
 * (0–9) are present on the connected device. While loaded it listens on two message-center topics
 * and re-reads the device's partial-update list whenever either one fires; unloading stops
 * listening. The slot collection is built once in the constructor, and device reads and removals
 * go through PartialUpdateService callbacks that set each slot's IShowImage flag. After an ID edit
 * is saved through PlayListService, RelatedProgram is called with the device serial and the
 * program UUID.
 */
using Base.MessageCenter;
using BLL.Program;
using Brireria.Core.Program.Models;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Protocol;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Program.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.Device;
using Brireria.Bll.JTTraffic;
using Brireria.UI.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.View;

namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    public class LocalJTProgramListUCViewModel : LocalProgramListUCViewModel
    {
        /// <summary>
        /// Records whether the two handlers are registered, so repeated OnLoaded calls subscribe
        /// only once and OnUnLoad only removes handlers that were added.
        /// </summary>
        private bool _messageSubscribed;
        public LocalJTProgramListUCViewModel()
        {
            IsJT = true;
            PreloadProgramListDataCore(ProgramType.JtProgram);
            // Routes the base list's right-button action to RightButtonPlayList, which reacts only
            // to type 3.
            RightButtonPlayListAction = RightButtonPlayList;
            // Ten fixed slots with indices 0 to 9, each shown by its own index as text; only slot
            // 0 starts checked, and no slot shows its image until a device read or a removal
            // changes it.
            _partialList = new ObservableCollection<PartialItem>
            {
                new PartialItem()
                {
                    IsChecked=true,
                    IShowImage=false,
                    Index =0,
                    TextInfo="0",
                },
                new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =1,
                    TextInfo="1",
                },
                new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =2,
                    TextInfo="2",
                },
                new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =3,
                    TextInfo="3",
                },
                new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =4,
                    TextInfo="4",
                },
                new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =5,
                    TextInfo="5",
                },new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =6,
                    TextInfo="6",
                },new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =7,
                    TextInfo="7",
                },new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =8,
                    TextInfo="8",
                },new PartialItem()
                {
                    IsChecked=false,
                    IShowImage=false,
                    Index =9,
                    TextInfo="9",
                },
            };
        }
        public override void OnLoaded(TreeDeviceItemModel deviceItemModel)
        {
            NLogHelper.LogInfo($"LocalJTProgramListUCViewModel loaded isJT {IsJT}");
            // The base load runs first and the topics are subscribed afterwards, so a pushed
            // message cannot start a device read before the base has loaded.
            base.OnLoaded(deviceItemModel);
            EnsureMessageSubscription();
        }

        public override void OnUnLoad()
        {
            // Handlers are removed before the base unload runs, so neither topic starts a device
            // read while the base is tearing down.
            RemoveMessageSubscription();
            base.OnUnLoad();
        }

        private void EnsureMessageSubscription()
        {
            if (_messageSubscribed)
            {
                return;
            }

            MessageCenter.Instance.Subscribe("PartialUpdatePushSuccess", OnPushDeviceStatusSuccess);
            MessageCenter.Instance.Subscribe("DEVICE_PLAY_Count_CHANGED", OnPushDeviceStatusSuccess);
            _messageSubscribed = true;
        }

        private void RemoveMessageSubscription()
        {
            if (!_messageSubscribed)
            {
                return;
            }

            MessageCenter.Instance.Unsubscribe("PartialUpdatePushSuccess", OnPushDeviceStatusSuccess);
            MessageCenter.Instance.Unsubscribe("DEVICE_PLAY_Count_CHANGED", OnPushDeviceStatusSuccess);
            _messageSubscribed = false;
        }

        /// <summary>
        /// The programType argument is not used; the query is always for JT programs.
        /// </summary>
        protected override List<PlayListData> GetPlayListMetaFromDB(ProgramType programType)
        {
            return NormalSingleton<PlayListService>.Instance.GetPlayListMetaListByProgramType(ProgramType.JtProgram);
        }
        /// <summary>
        /// Called with the new ID only after a changed ID is saved and the edited program is the
        /// selected one.
        /// </summary>
        public Action<int> SelectJtProgramIdChangeAction { get; set; }
        private void RightButtonPlayList(string uuid, int type, string name)
        {
            // Only type 3 opens the JT ID editor; every other type does nothing here.
            if (type == 3)
            {
                ShowEditJtProgramIdWin(uuid);
            }
        }
        private void ShowEditJtProgramIdWin(string uuid)
        {
            // The lookup uses the in-memory PlayLists; if PlayLists is null or has no program with
            // this UUID, the rename-failed message is shown and no dialog opens.
            var program = PlayLists?.FirstOrDefault(x => x.Uuid == uuid);
            if (program != null)
            {
                GeneralNumberPromptBox promptBox = new GeneralNumberPromptBox(System.Windows.Application.Current.MainWindow);
                // If the dialog's DataContext is not this view model type, the dialog still opens
                // but has no title, preset number or callback, so confirming it changes nothing.
                if (promptBox.DataContext is GeneralNumberPromptBoxViewModel viewModel)
                {
                    viewModel.Title = ResourceDictionaryManager.GetResource("Program_EditText");
                    viewModel.SecondHeadVisibility = true;
                    viewModel.SecondTitle = "ID";
                    viewModel.NumberContext = program.JTProgramId;
                    // The callback reads NumberContext only on confirm, so it gets the number the
                    // user entered rather than the preset JT ID.
                    viewModel.CallBack = res =>
                    {
                        if (res == GeneralPromptBoxResultType.Confirm)
                        {
                            EditJtProgramId(uuid, viewModel.NumberContext, program);
                        }
                    };
                }
                
                promptBox.ShowDialog();
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), UI.Common.Enum.ResultType.Failed, 3);
            }
        }
        private void EditJtProgramId(string uuid, int id,ProgramModel programModel)
        {
            // Reloads the program from storage by UUID; a missing record or one that is not JT
            // data fails without changing the list item.
            var program = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(uuid);
            if (program != null)
            {
                if (program is not JtPlayListData jtProgram)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"),
                        UI.Common.Enum.ResultType.Failed, 3);
                    return;
                }
                // If the stored ID already equals the entered one, nothing is written. The list
                // item still takes the ID, success is shown and the relation is refreshed, but
                // SelectJtProgramIdChangeAction is not called.
                if (jtProgram.JTProgramId == id)
                {
                    programModel.JTProgramId = id;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"),
                        UI.Common.Enum.ResultType.Success, 3);
                    NLogHelper.LogInfo("编辑JT节目ID更新关联关系1");
                    RelatedProgram(DeviceModel.Sn,programModel.Uuid);
                }
                else
                {
                    // The new ID is set on the loaded record before saving; if UpdatePlayList
                    // returns false, only that loaded copy holds it, while the list item keeps its
                    // old ID.
                    jtProgram.JTProgramId = id;
                    if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(jtProgram))
                    {
                        programModel.JTProgramId = id;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"),
                            UI.Common.Enum.ResultType.Success, 3);
                        if (this.SelectedProgram?.Uuid == uuid)
                        {
                            this.SelectJtProgramIdChangeAction?.Invoke(id); 
                        }
                        NLogHelper.LogInfo("编辑JT节目ID更新关联关系2");
                        RelatedProgram(DeviceModel.Sn,programModel.Uuid);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"),
                            UI.Common.Enum.ResultType.Failed, 3);
                    }
                }
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"),
                    UI.Common.Enum.ResultType.Failed, 3);
            }
        }
        #region 部分更新单相关属性方法

        private ObservableCollection<PartialItem> _partialList;

        public ObservableCollection<PartialItem> PartialList
        {
            get { return _partialList; }
            set { SetProperty(ref _partialList, value); }
        }

        private ICommand _menuCommand;

        public ICommand MenuCommand
        {
            get
            {
                if (_menuCommand == null)
                {
                    // Always executable; the command parameter is the slot ID to remove.
                    _menuCommand = new DelegateCommand<object>(MenuCMD, arg => true);
                }

                return _menuCommand;
            }
        }

        /// <summary>
        /// 移除指定ID的局部更新
        /// </summary>
        public void MenuCMD(object obj)
        {
            try
            {
                // Convert.ToInt32 turns "3" into 3 and a null parameter into 0. A non-numeric
                // value throws, is logged and removes nothing.
                int id = Convert.ToInt32(obj);
                RemovePartialUpdate(id);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("MenuCMD Exception");
            }
        }
        /// <summary>
        /// 刷新节目列表（获取并显示局部更新）
        /// </summary>
        public override void UpdataPorgramList()
        {
            // If DeviceModel is null or its status is anything but OnlineLogged, all slot images
            // are cleared and the device is not queried.
            if (DeviceModel is not { Status: DeviceStatus.OnlineLogged })
            {
                ClearShowImage();
                return;
            }
            
                //获取局部更新文件清单
                PartialUpdateService.Instance.GetPartialUpdate(delegate (ResultData<JtFileInfo> result)
                {
                    // Two checks must pass: the service call itself and the IsSuccess flag of the
                    // returned file info. A failure at either level shows the same read-error
                    // message.
                    if (result != null && result.IsSuccess)
                    {
                        var data = result.Data;
                        if (data != null && data.IsSuccess)
                        {
                            //解析ID列表并显示
                            ShowPartialUpdateWin(data.FileNames);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), UI.Common.Enum.ResultType.Failed, 3);
                            NLogHelper.LogDebug("回读失败：读取局部更新失败");
                        }
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), UI.Common.Enum.ResultType.Failed, 3);
                        NLogHelper.LogDebug("回读失败：读取局部更新失败");
                    }
                });
            
        }
        /// <summary>
        /// 显示局部更新界面
        /// </summary>
        /// <param name="items">局部更新ID列表</param>
        private void ShowPartialUpdateWin(string[] items)
        {
            // With no slots, the method returns before clearing, so nothing changes.
            if (this.PartialList == null || this.PartialList.Count == 0)
            {
                return;
            }

            // Clearing first hides every slot the device no longer reports. For file names
            // ["2","7"], only slots 2 and 7 end up shown. A non-numeric name throws and stops the
            // loop, so earlier names stay shown and later ones are skipped. A null array is caught
            // the same way.
            ClearShowImage();
            try
            {
                for (int i = 0; i < items.Length; i++)
                {
                    SetShowImage(Convert.ToInt32(items[i]));
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ShowPartialUpdateWin Exception");
            }

        }

        private void ClearShowImage()
        {
            // Only the flag of each existing item changes; the collection itself keeps its items
            // and order.
            foreach (var item in PartialList.ToList())
            {
                item.IShowImage = false;
            }
        }
        /// <summary>
        /// 设置Image=true的Index
        /// </summary>
        /// <param name="intImage"></param>
        private void SetShowImage(int intImage)
        {
            var ipslist = PartialList.ToList();
            // An ID outside 0–9 matches no slot and is ignored without error.
            PartialItem resultItem = ipslist.Find(c => c.Index == intImage);
            if (resultItem != null)
            {
                resultItem.IShowImage = true;
            }
        }
        /// <summary>
        /// 移除指定ID的局部更新
        /// </summary>
        /// <param name="index">上报的ID</param>
        private void RemovePartialUpdate(int index)
        {
            // Offline or logged-out devices trigger LoginAction instead of a removal. Any other
            // status goes on to the request, unlike UpdataPorgramList, which needs OnlineLogged.
            if (DeviceModel.Status == DeviceStatus.Offline || DeviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
                return; 
                
            }
            PartialUpdateService.Instance.RemovePartialUpdate(index, delegate (ResultData<bool> result)
            {
                // A slot counts as removed only if the result is non-null, IsSuccess is true and
                // Data is true. The slot is then hidden locally without re-reading the device
                // list.
                if (result != null && result.IsSuccess && result.Data)
                {
                    ChangeUI(index);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_RemoveSuccess"),
                            UI.Common.Enum.ResultType.Success, 3);
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_RemoveFail"),
                            UI.Common.Enum.ResultType.Failed, 3);
                }
            });
        }

        // 修改image状态
        private void ChangeUI(int index, bool isRemove = true)
        {
            if (PartialList == null || PartialList.Count == 0)
            {
                return;
            }

            PartialItem resultItem = PartialList.ToList().Find(c => c.Index == index);
            if (resultItem != null)
            {
                if (isRemove)
                {
                    resultItem.IShowImage = false;
                    return;
                }

                resultItem.IShowImage = true;
            }
        }
        private void OnPushDeviceStatusSuccess(object sender, MessageEventArgs e)
        {
            // Both topics lead to the same full re-read of the device's partial-update list; the
            // sender and event data are not used.
            UpdataPorgramList();
        }

        #endregion
    }
}
