/*
 * Lets the user choose one of ten numbered partial-update slots and publish a JT play list to the
 * device selected in the tree through PartialUpdateService. Selecting a device tree item forwards
 * its DeviceModel to that service. Init reads back which slots the device already holds and marks
 * them with IShowImage. Publishing sends the play list as UTF-8 JSON together with the index of
 * the checked slot.
 */
using System.Collections.ObjectModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common.ViewModel;
using System.Windows.Input;
using Brireria.Bll.JTTraffic;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using System.Text;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.ViewModel.PartialUpdate
{
    public class PartialUpdateViewModel : UiDeviceSelectedViewModel
    {

        //传入节目Model
        public PlayListData PlayListModel { get; set; }


        #region PartialList

        private ObservableCollection<PartialItem> _partialList;

        public ObservableCollection<PartialItem> PartialList
        {
            get { return _partialList; }
            set
            {

                SetProperty(ref _partialList, value);
            }
        }
        #endregion

        /// <summary>
        /// Builds slots 0 to 9, each with TextInfo equal to its Index; slot 0 starts checked, so a
        /// publish with no change targets slot 0.
        /// </summary>
        public PartialUpdateViewModel() : base(false)
        {
            _partialList = new ObservableCollection<PartialItem>();
            PartialList.Add(new PartialItem()
            {
                IsChecked = true,
                IShowImage = false,
                Index = 0,
                TextInfo = "0"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 1,
                TextInfo = "1"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 2,
                TextInfo = "2"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 3,
                TextInfo = "3"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 4,
                TextInfo = "4"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 5,
                TextInfo = "5"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 6,
                TextInfo = "6"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 7,
                TextInfo = "7"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 8,
                TextInfo = "8"
            });
            PartialList.Add(new PartialItem()
            {
                IsChecked = false,
                IShowImage = false,
                Index = 9,
                TextInfo = "9"
            });

        }

        /// <summary>
        /// Non-device tree items are ignored and leave the service's device unchanged.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel deviceItemModel)
            {
                PartialUpdateService.Instance.SetDeviceModel(deviceItemModel.DeviceModel);
            }
        }


        #region 发布

        private ICommand _publishCommand;

        public ICommand PublishCommand => _publishCommand ?? (_publishCommand = new DelegateCommand<object>(OnPublishCommand, _ => true));

        /// <summary>
        /// Does nothing unless PlayListModel is a JtPlayListData. Success is shown only when the
        /// result is non-null, successful and its Data is true; anything else, including a null
        /// result, shows the failure message.
        /// </summary>
        private void OnPublishCommand(object obj)
        {
            if (PlayListModel is not JtPlayListData playListData)
            {
                return;
            }

            byte[] schedule =
                Encoding.UTF8.GetBytes(iJsonConvert.SerializeObject(playListData, Formatting.Indented));

            //下发
            PartialUpdateService.Instance.SetPartialUpdate(GetCheckedCount(), schedule, (ResultData<bool> result) =>
            {
                if (result != null && result.IsSuccess && result.Data)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_PublishSuccess"), ResultType.Success);
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_PublishFail"),
                        ResultType.Failure);
                }
            });
        }

        #endregion

        //初始化获取设备的局部更新
        public void Init()
        {
            // The failure message and log are reached whenever the result is null or unsuccessful,
            // its data is null, or data.IsSuccess is not true; only a full success returns early.
            PartialUpdateService.Instance.GetPartialUpdate((result) =>
            {
                if (result != null)
                    if (result.IsSuccess)
                    {
                        JtFileInfo data = result.Data;
                        if (data != null && data.IsSuccess == true) //播放盒也要有回读结果
                        {
                            ShowPartialUpdateWin(data.FileNames);
                            return;
                        }
                    }
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"),
                    ResultType.Failure);
                NLogHelper.LogDebug("回读失败：初始化读取局部更新失败");
            });
        }

        /// <summary>
        /// Returns the Index of the first checked slot, not a count: slots 3 and 5 checked give 3.
        /// With nothing checked or a null list it returns 0, the same as slot 0 being checked.
        /// </summary>
        public int GetCheckedCount()
        {
            for (int i = 0; i < PartialList?.Count; i++)
            {
                if (PartialList[i].IsChecked)
                {
                    return PartialList[i].Index;
                }
            }
            return 0;
        }


        /// <summary>
        /// Each file name must parse as an integer slot number. A name that does not parse, or a
        /// null array, lands in the catch, which logs and stops; slots marked before that point
        /// stay marked. Marks are only set here, never cleared.
        /// </summary>
        private void ShowPartialUpdateWin(string[] items)
        {
            if (PartialList == null || PartialList.Count == 0)
            {
                return;
            }
            try
            {
                for (int i = 0; i < items.Length; i++)
                {
                    SetShowImage(Convert.ToInt32(items[i]));
                }
            }
            catch
            {
                NLogHelper.LogError("ShowPartialUpdateWin Exception");
            }

        }

        /// <summary>
        /// Numbers with no matching Index, such as 12 or -1, are ignored.
        /// </summary>
        private void SetShowImage(int intImage)
        {
            PartialItem partialItem = PartialList.ToList().Find(c => c.Index == intImage);
            if (partialItem != null)
            {
                partialItem.IShowImage = true;
            }

        }

    }
}
