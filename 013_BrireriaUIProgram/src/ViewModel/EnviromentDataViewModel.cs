/*
 * Backs the dialog that picks which environment or weather data items are shown. The items are
 * edited in place, and the result goes out through SetListAction: 1 with the same collection on
 * confirm, 0 with null on cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;

namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// 环境监测/天气显示项编辑窗（EnvironMentEdit）：勾选要显示的数据项；
    /// 确定时以 SetListAction(1, 项目) 交回，取消时 SetListAction(0, null)。
    /// </summary>
    public class EnviromentDataViewModel : ViewModelBase
    {
        private ICommand _confirmCommand;
        private ICommand _cancelCommand;

        public EnviromentDataViewModel(ObservableCollection<EnvironmentDataItem> items, MediaTypeEnum mediaType, bool isWeather, bool isJtProgram)
        {
            // A null collection becomes an empty one, so Items is never null.
            Items = items ?? new ObservableCollection<EnvironmentDataItem>();
            MediaType = mediaType;
            IsWeather = isWeather;
            IsJtProgram = isJtProgram;
        }

        public ObservableCollection<EnvironmentDataItem> Items { get; }

        public MediaTypeEnum MediaType { get; }

        public bool IsWeather { get; }

        public bool IsJtProgram { get; }

        /// <summary>全部勾选时为 true；设为 true/false 时勾选/取消全部项</summary>
        public bool AllSelected
        {
            // An empty list reports false, so an empty dialog never shows as all selected.
            // Changing one item's IsSelected does not raise AllSelected from this class.
            get => Items.Count > 0 && Items.All(x => x.IsSelected);
            set
            {
                foreach (var item in Items)
                {
                    item.IsSelected = value;
                }
                // The change is raised after every item has been set.
                RaisePropertyChanged();
            }
        }

        /// <summary>结果回调：1 = 确定（附编辑后的项目），0 = 取消</summary>
        public Action<int, ObservableCollection<EnvironmentDataItem>> SetListAction { get; set; }

        /// <summary>
        /// The collection passed back is the one edited in place, not a copy.
        /// </summary>
        public ICommand ConfirmCommand => _confirmCommand ??= new DelegateCommand<object>(_ => SetListAction?.Invoke(1, Items));

        /// <summary>
        /// Cancel sends null, so the receiver has to check the code before using the list.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand<object>(_ => SetListAction?.Invoke(0, null));
    }
}
