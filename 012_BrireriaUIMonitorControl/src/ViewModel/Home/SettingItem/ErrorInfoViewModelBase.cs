/*
 * Shared view-model state for the error and alarm pop-ups: monitor info, the live device alarm and
 * program error lists, and the first errors shown. Every setter raises change notification except
 * when SelectProgrom gets a program with the same non-null Id. Before a pop-up shows, the two
 * commands copy the live lists into the Temp lists, and the view binds to those snapshots. If the
 * live list is null or empty, the matching IsOpen flag is forced to false instead.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;


public class ErrorInfoViewModelBase: ViewModelBase
{
    
    private MonitorInfo _firstMonitorInfo;
    
    
    private ObservableCollection<MonitorDeviceInfo> _monitorDeviceInfos = new();
    
    private ObservableCollection<MonitorDeviceInfo> _tempMonitorDeviceInfos = new();
    
    private ObservableCollection<ProgramAbnormalInfo> _programAbnormalInfos = new();
    
    private ObservableCollection<ProgramAbnormalInfo> _tempProgramAbnormalInfos = new();

    private ProgramAbnormalMode _firstAbnormal;

    private ProgramAbnormalMode _secondAbnormal;

    private bool isShowThirdAbnormal;

    private ObservableCollection<ProgramAbnormalMode> _programAbnormal = new();
    
    private ProgramMode _selectProgrom;
    
    private string _firstErrinfo;
    private bool _programIsOpen;
    private bool _deviceIsOpen;



    /// <summary>
    /// Goes through SetProperty, while the setters below call RaisePropertyChanged directly, even
    /// when the value is unchanged.
    /// </summary>
    public MonitorInfo FirstMonitorInfo
    {
        set => SetProperty(ref _firstMonitorInfo, value);
        get => _firstMonitorInfo;
    }






    public ObservableCollection<MonitorDeviceInfo> MonitorDeviceInfos
    {
        set
        {
            _monitorDeviceInfos = value;
            RaisePropertyChanged();
        }
        get => _monitorDeviceInfos;
    }
    
    public ObservableCollection<MonitorDeviceInfo> TempMonitorDeviceInfos
    {
        set
        {
            _tempMonitorDeviceInfos = value;
            RaisePropertyChanged();
        }
        get => _tempMonitorDeviceInfos;
    }

    public ObservableCollection<ProgramAbnormalInfo> ProgramAbnormalInfos
    {
        set
        {
            _programAbnormalInfos = value;
            RaisePropertyChanged();
        }
        get => _programAbnormalInfos;
    }
    
    public ObservableCollection<ProgramAbnormalInfo> TempProgramAbnormalInfos
    {
        set
        {
            _tempProgramAbnormalInfos = value;
            RaisePropertyChanged();
        }
        get => _tempProgramAbnormalInfos;
    }

    public ProgramAbnormalMode FirstAbnormal
    {
        get => _firstAbnormal;
        set
        {
            _firstAbnormal = value;
            RaisePropertyChanged();
        }
    }

    public ProgramAbnormalMode SecondAbnormal
    {
        get => _secondAbnormal;
        set
        {
            _secondAbnormal = value;
            RaisePropertyChanged();
        }
    }

    public bool IsShowThirdAbnormal
    {
        get => isShowThirdAbnormal;
        set
        {
            isShowThirdAbnormal = value;
            RaisePropertyChanged();
        }
    }


    public ProgramMode SelectProgrom
    {
        get => _selectProgrom;
        set
        {
            // If the current program and the new one share a non-null Id, the setter returns early
            // and keeps the old instance. A null value, a null current program or a null current
            // Id always replaces the program and notifies.
            if (value != null && _selectProgrom != null)
            {
                if (_selectProgrom.Id != null && _selectProgrom.Id == value.Id)
                {
                    return;
                }
            }

            _selectProgrom = value;
            RaisePropertyChanged();
        }
    }
    
    public string FirstErrinfo
    {
        get => _firstErrinfo;
        set
        {
            _firstErrinfo = value;
            RaisePropertyChanged();
        }
    }

    public bool ProgramIsOpen
    {
        get => _programIsOpen;
        set
        {
            _programIsOpen = value;
            RaisePropertyChanged();
        }
    }
    
    public bool DeviceIsOpen
    {
        get => _deviceIsOpen;
        set
        {
            _deviceIsOpen = value;
            RaisePropertyChanged();
        }
    }



    public ObservableCollection<ProgramAbnormalMode> ProgramAbnormals
    {
        get => _programAbnormal;
        set
        {
            _programAbnormal = value;
            RaisePropertyChanged();
        }
    }

    #region 打开程序命令

    private ICommand _programOpenedCommand;
    /// <summary>
    /// The command is created on first access and then reused, so every binding gets the same
    /// instance.
    /// </summary>
    public ICommand ProgramOpenedCommand =>
        _programOpenedCommand ??= new DelegateCommand<object>(OnProgramOpened);
    #endregion

    #region 打开报警命令

    private ICommand _deviceOpenedCommand;
    public ICommand DeviceOpenedCommand =>
        _deviceOpenedCommand ??= new DelegateCommand<object>(OnDeviceOpened);
    #endregion
    

    /// <summary>
    /// 打开报错信息按钮
    /// </summary>
    /// <param name="obj"></param>
    public void OnProgramOpened(object obj)
    {
        // With nothing to show, the pop-up is closed and TempProgramAbnormalInfos keeps its
        // previous contents.
        if (ProgramAbnormalInfos == null || ProgramAbnormalInfos.Count == 0)
        {
            ProgramIsOpen = false;
            return;
        }

        var lastData = new ObservableCollection<ProgramAbnormalInfo>();
        foreach (var item in ProgramAbnormalInfos.ToArray())
        {
            // Each entry is rebuilt so the source item's modes stay untouched. DistinctBy keeps
            // the first mode for each ErrorCode and PageId pair: modes (E1,P1), (E1,P1), (E1,P2)
            // become two.
            var newItem = new ProgramAbnormalInfo
            {
                Sn = item.Sn,
                ProgramName = item.ProgramName,
                DeviceName = item.DeviceName,
                CurrentDateTime = item.CurrentDateTime,
                ProgramAbnormalModes = new (item.ProgramAbnormalModes.DistinctBy(x => new {x.ErrorCode, x.PageId}))
            };
            lastData.Add(newItem);
        }

        // Assigning a new collection, rather than refilling the old one, raises a single
        // notification for the whole list.
        TempProgramAbnormalInfos = lastData;
    }
    
    /// <summary>
    /// 打开报警按钮
    /// </summary>
    /// <param name="obj"></param>
    public void OnDeviceOpened(object obj)
    {
        if (MonitorDeviceInfos == null || MonitorDeviceInfos.Count == 0)
        {
            DeviceIsOpen = false;
            return;
        }

        // This is a shallow copy that holds the same MonitorDeviceInfo objects. Edits to those
        // objects still show in the pop-up, while adds and removes on MonitorDeviceInfos do not.
        TempMonitorDeviceInfos = new ObservableCollection<MonitorDeviceInfo>(MonitorDeviceInfos.ToArray());
    }
}
