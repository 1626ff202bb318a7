/*
 * Holds the editable rows of the auto brightness table and the sensor sampling parameters.
 * LoadData reads both from BrightnessService, and Confirm writes both back. The add and delete
 * commands edit the list and keep a row selected. Confirm first rejects a table with duplicate
 * ambient values, then sends the rows sorted by ambient brightness. Callbacks replace whole
 * properties, so bound views are told through property notification. Subclasses can override
 * Confirm and reuse the duplicate check and the sorted solution.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Control.Brightness.Model;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// View model of the auto brightness dialog: the table that maps the ambient brightness read by
    /// the light sensor to the screen brightness, and the sensor's sampling interval and count.
    /// </summary>
    public class BrightnessMappingTableVM : ViewModelBase
    {
        /// <summary>
        /// Invoked with true when the table was applied with at least one row, then the dialog closes.
        /// </summary>
        public Action<bool> CloseAction { get; set; }

        private ObservableCollection<Segment> _dataList = new ObservableCollection<Segment>();
        public ObservableCollection<Segment> DataList
        {
            get { return _dataList; }
            set { SetProperty(ref _dataList, value); }
        }

        private Segment _dataSelectedItem;
        public Segment DataSelectedItem
        {
            get { return _dataSelectedItem; }
            set { SetProperty(ref _dataSelectedItem, value); }
        }

        private BrightnessAcquicent _acquicent = new BrightnessAcquicent();
        /// <summary>
        /// 光感采集参数
        /// </summary>
        public BrightnessAcquicent Acquicent
        {
            get { return _acquicent; }
            set { SetProperty(ref _acquicent, value); }
        }

        private ICommand _addCommand;
        /// <summary>
        /// Each command is created on first read and can always run; its parameter is ignored.
        /// </summary>
        public ICommand AddCommand => _addCommand ??= new DelegateCommand<object>(_ => AddRow(), _ => true);

        private ICommand _deleteCommand;
        public ICommand DeleteCommand => _deleteCommand ??= new DelegateCommand<object>(_ => DeleteRow(), _ => true);

        private ICommand _confirmCommand;
        public ICommand ConfirmCommand => _confirmCommand ??= new DelegateCommand<object>(_ => Confirm(), _ => true);

        /// <summary>
        /// Reads the device's current table and sampling parameters.
        /// </summary>
        public void LoadData()
        {
            // The two reads are sent independently. Only a failed table read logs and shows a
            // message; a failed parameter read keeps the current Acquicent.
            BrightnessService.Instance.GetAutoAdjustSolution(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // A missing segment list becomes an empty table, and the first row is
                    // selected, or null when there are no rows.
                    DataList = new ObservableCollection<Segment>(result.Data.SegmentList ?? new System.Collections.Generic.List<Segment>());
                    DataSelectedItem = DataList.FirstOrDefault();
                    return;
                }
                NLogHelper.LogWarn($"BrightnessMappingTableVM.LoadData failed, code={result?.Code}, message={result?.Message}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_GetInfoFail"), ResultType.fail);
            });
            BrightnessService.Instance.GetBrightnessAcquicent(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    Acquicent = result.Data;
                }
            });
        }

        /// <summary>
        /// The rows as a solution, ordered by ambient brightness.
        /// </summary>
        protected AutoBrightSolution BuildSolution()
        {
            // Rows may be entered in any order: rows with ambient 50, 10 and 30 are sent as 10,
            // 30, 50. A null list gives an empty solution.
            return new AutoBrightSolution
            {
                SegmentList = (DataList ?? new ObservableCollection<Segment>()).OrderBy(x => x.EnvironmentBrightness).ToList()
            };
        }

        private void AddRow()
        {
            DataList ??= new ObservableCollection<Segment>();
            // The new row continues from the row with the highest ambient brightness. If that row
            // is at ambient 40 with screen 70, the new row is ambient 41, screen 70. An empty
            // table starts at 0, 0.
            var last = DataList.OrderBy(x => x.EnvironmentBrightness).LastOrDefault();
            var row = new Segment
            {
                EnvironmentBrightness = last == null ? 0 : last.EnvironmentBrightness + 1,
                ScreenBrightness = last == null ? 0 : last.ScreenBrightness
            };
            DataList.Add(row);
            DataSelectedItem = row;
        }

        private void DeleteRow()
        {
            if (DataList == null || DataSelectedItem == null)
            {
                return;
            }
            // After removal the first row is selected, not a neighbour of the deleted one.
            DataList.Remove(DataSelectedItem);
            DataSelectedItem = DataList.FirstOrDefault();
        }

        /// <summary>
        /// Two rows with the same ambient brightness would map it twice; such a table is not sent.
        /// </summary>
        protected bool HasSameEnvironmentBrightness()
        {
            // Any duplicate makes the count of distinct ambient values smaller than the row count;
            // a null list counts as having none.
            if (DataList == null || DataList.Select(x => x.EnvironmentBrightness).Distinct().Count() == DataList.Count)
            {
                return false;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_RuleExsit"), ResultType.fail);
            return true;
        }

        protected virtual void Confirm()
        {
            if (HasSameEnvironmentBrightness())
            {
                return;
            }
            var solution = BuildSolution();
            // The sampling parameters are sent without checking their result; only the table's
            // result decides success and closing.
            BrightnessService.Instance.SetBrightnessAcquicent(Acquicent, _ => { });
            BrightnessService.Instance.SetAutoAdjustSolution(solution, result =>
            {
                if (result != null && result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetSuccess"), ResultType.Correct);
                    // The dialog closes only on success, and the flag is false when the table sent
                    // was empty.
                    CloseAction?.Invoke(solution.SegmentList.Count > 0);
                    return;
                }
                NLogHelper.LogWarn($"BrightnessMappingTableVM.Confirm failed, code={result?.Code}, message={result?.Message}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_TimeSetFail"), ResultType.fail);
            });
        }
    }
}
