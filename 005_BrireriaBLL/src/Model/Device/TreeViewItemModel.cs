/*
 * Defines the view models behind the device tree, where groups and devices share one base type and
 * nest through an observable Children collection. TreeItemModel supplies defaults for the tree
 * properties, and many of these defaults discard writes. Groups and devices override them with
 * their own backing fields and copy edits into the wrapped DeviceGroupModel or DeviceModel. A
 * group's Expand change is passed to DeviceListService. SetResult is a separate set of flags
 * reporting which steps of a time setting finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Model.Device
{
    /// <summary>
    /// 时间设置返回结果
    /// </summary>
    public class SetResult
    {
        /// <summary>
        /// Starts as true, so a result counts as successful until a caller sets it to false.
        /// </summary>
        public bool IsSuccess { get; set; } = true;
        /// <summary>
        /// 是否设置了底层的时区
        /// </summary>
        public bool SetZoneComplete { get; set; }

        /// <summary>
        /// 是否设置了日期与时间
        /// </summary>
        public bool SetTimeComplete { get; set; }

        /// <summary>
        /// 是否设置了底层的日期与时间格式
        /// </summary>
        public bool SetParaComplete { get; set; }


        /// <summary>
        /// 是否手动校正了时间
        /// </summary>
        public bool IsManualCorrectTime { get; set; }
    }

    public abstract class TreeItemModel : ViewModelBase
    {
        private bool _isSelected;
        private bool _isMultiSelected;//多选
        private ObservableCollection<TreeItemModel>? _children;
        private string? _errorCode;
        /// <summary>
        /// Serialises AddToChildren, AddAllToChildren and SetChildren against each other. Reading
        /// or assigning Children directly does not take this lock.
        /// </summary>
        private readonly object LockObj = new object();

        protected TreeItemModel()
        {
        }

        /// <summary>
        /// IP地址
        /// </summary>
        public virtual string IpAddress { get; set; } = "";

        /// <summary>
        /// SN编码
        /// </summary>
        public virtual string SN { get; set; } = "---";

        /// <summary>
        /// 软件版本
        /// </summary>
        public virtual string Version { get; set; } = "";

        private bool _isVisible = true;

        public virtual bool IsItemSelected
        {
            get => _isSelected;
            set { SetProperty(ref _isSelected, value); }
        }

        public virtual bool IsMultiSelected
        {
            get => _isMultiSelected;
            set { SetProperty(ref _isMultiSelected, value); }
        }
        /// <summary>
        /// Most of the base properties below return a fixed value and have empty setters. A
        /// subclass that overrides only the getter, such as Name or ProductName on a device,
        /// therefore keeps the empty setter, and assignments to it have no effect.
        /// </summary>
        public virtual bool IsGroup => false;

        /// <summary>
        /// 标识
        /// 分组id 或 设备sn
        /// </summary>
        public virtual string Id => "";

        /// <summary>
        /// 父级
        /// </summary>
        public virtual string Pid { get => ""; set { } }

        /// <summary>
        /// 名称
        /// </summary>
        public virtual string Name { get => ""; set { } }

        /// <summary>
        /// 分辨率
        /// </summary>
        public virtual string Resolution { get => ""; set { } }

        /// <summary>
        /// 产品型号
        /// </summary>
        public virtual string ProductName { get => ""; set { } }

        /// <summary>
        /// 层级
        /// </summary>
        public virtual int Level { get => 0; set { } }

        /// <summary>
        /// 是否展开
        /// </summary>
        public virtual bool Expand { get => false; set { } }

        /// <summary>
        /// 排序
        /// </summary>
        public virtual int OrderIndex { get => 0; set { } }

        /// <summary>
        /// 子项目
        /// </summary>
        public ObservableCollection<TreeItemModel> Children
        {
            // The collection is created on first read, so Children is never null, even before
            // anything is added.
            get => _children ?? (_children = new ObservableCollection<TreeItemModel>());
            // Replacing the collection raises a change for Children, which lets bindings move to
            // the new instance.
            set => SetProperty(ref _children, value);
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public virtual DateTime CreatedTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public virtual DateTime UpdateTime { get; set; }
        public void AddToChildren(TreeItemModel treeItemModel)
        {
            lock (LockObj)
            {
                Children.Add(treeItemModel);
            }
        }

        public void AddAllToChildren(IEnumerable<TreeItemModel> treeItemModels)
        {
            lock (LockObj)
            {
                Children.TryAddAll(treeItemModels);
            }
        }

        public void SetChildren(IEnumerable<TreeItemModel> treeItemModels)
        {
            lock (LockObj)
            {
                // Installs a new collection through the Children setter rather than editing the
                // existing one, so listeners see a single replacement of the property.
                Children = new ObservableCollection<TreeItemModel>(treeItemModels);
            }
        }


        public virtual DeviceStatus Status { get; set; }

        /// <summary>
        /// 是否冻结
        /// 分组不会设值，一直是false
        /// </summary>
        public virtual bool IsFrozen { get; set; }

        /// <summary>
        /// 分组不会设值，一直是false
        /// </summary>
        public virtual bool IsBlackScreen { get; set; }

        /// <summary>
        /// 可视,用于搜索过滤设备
        /// </summary>
        public virtual bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// 错误代码（用于连接失败时显示错误信息）
        /// </summary>
        public virtual string? ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }
    }

    /// <summary>
    /// 包含 id=0 或 分组 
    /// </summary>
    public class TreeGroupItemModel : TreeItemModel
    {

        /// <summary>
        /// A null group model is tolerated for the initial values, and Level then defaults to 1.
        /// The backing fields are assigned directly rather than through SetProperty, so no setter
        /// logic runs while the item is built.
        /// </summary>
        public TreeGroupItemModel(DeviceGroupModel deviceGroupModel, ObservableCollection<TreeItemModel> children)
        {
            this.DeviceGroupModel = deviceGroupModel;
            _pid = deviceGroupModel?.Pid ?? "";
            _name = deviceGroupModel?.Name ?? "";
            _level = deviceGroupModel?.Level ?? 1;
            _expand = deviceGroupModel?.Expand ?? false;
            _orderIndex = deviceGroupModel?.OrderIndex ?? 0;
            Children = children;
        }
        //组ID
        public DeviceGroupModel DeviceGroupModel { get; protected set; }

        public override bool IsGroup => true;

        public override string Id => DeviceGroupModel.Id ?? "";

        private string _pid = "";
        /// <summary>
        /// Pid and Level copy the value into DeviceGroupModel on every assignment, even when the
        /// value is unchanged. OrderIndex copies it only when SetProperty reports a change.
        /// </summary>
        public override string Pid
        {
            get => _pid;
            set
            {
                SetProperty(ref _pid, value);
                if (DeviceGroupModel != null)
                {
                    DeviceGroupModel.Pid = value;
                }
            }
        }

        private string _name = "";
        public override string Name
        {
            get => _name;
            set
            {
                // Name and Expand write to the group model before updating the field, and they
                // need DeviceGroupModel to be set.
                DeviceGroupModel.Name = value;
                SetProperty(ref _name, value);
            }
        }

        private int _level;
        public override int Level
        {
            get => _level;
            set
            {
                SetProperty(ref _level, value);
                if (DeviceGroupModel != null)
                {
                    DeviceGroupModel.Level = value;
                }
            }
        }

        private int _orderIndex;

        public override int OrderIndex
        {
            get => _orderIndex;
            set
            {
                if (SetProperty(ref _orderIndex, value))
                {
                    if (DeviceGroupModel != null)
                    {
                        DeviceGroupModel.OrderIndex = value;
                    }
                }
            }
        }


        private bool _expand;

        public override bool Expand
        {
            get => _expand;
            set
            {
                DeviceGroupModel.Expand = value;
                SetProperty(ref _expand, value);
            }
        }


        private bool _isEditing;

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                SetProperty(ref _isEditing, value);
            }
        }
        /// <summary>
        /// When there is no group model, each read returns the current time.
        /// </summary>
        public override DateTime CreatedTime { get => DeviceGroupModel?.CreatedTime ?? DateTime.Now; set => DeviceGroupModel.CreatedTime = value; }
        public override DateTime UpdateTime { get => DeviceGroupModel?.UpdateTime ?? DateTime.Now; set => DeviceGroupModel.UpdateTime = value; }


        /// <summary>
        /// Only Expand is acted on here: its new state is logged and passed to
        /// DeviceListService.UpdateGroupExpanded. Other property names are ignored.
        /// </summary>
        protected override void PropertyChangedCompleted(string propertyName)
        {
            if (propertyName == nameof(Expand))
            {
                NLogHelper.LogDebug("Expand changed>>>>>>" + Name + ">>>" + Id + ">>>" + Expand);
                UpdateGroupExpanded();
                return;
            }

        }

        private void UpdateGroupExpanded()
        {
            DeviceListService.Instance.UpdateGroupExpanded(this, Expand);
        }

        /// <summary>
        /// Groups report an empty address and a fixed OnlineNotLogged status. Only the getter of
        /// Status is overridden, so an assignment is stored in the base auto-property, but reads
        /// still return OnlineNotLogged.
        /// </summary>
        public override string IpAddress => "";
        public override DeviceStatus Status => DeviceStatus.OnlineNotLogged;
    }

    /// <summary>
    /// 设备
    /// </summary>
    public class TreeDeviceItemModel : TreeItemModel
    {
        /// <summary>
        /// deviceModel must not be null, because DeviceGroupId and OrderIndex are read from it
        /// directly. Resolution is fixed at construction from Width and Height; for example, 1920
        /// and 1080 give "1920*1080". Status is a snapshot that later changes on the model do not
        /// update.
        /// </summary>
        public TreeDeviceItemModel(DeviceModel deviceModel, int level = 1)
        {
            DeviceModel = deviceModel;
            _level = level;
            _pid = deviceModel.DeviceGroupId ?? "";
            _orderIndex = deviceModel.OrderIndex;
            _expand = false;
            _resolution = $"{DeviceModel?.Width}*{DeviceModel?.Height}";
            _status = deviceModel.Status;
        }

        public DeviceModel DeviceModel { get; }

        public override bool IsGroup => false;

        public override string Id => DeviceModel?.Sn ?? "";

        private string _pid;
        /// <summary>
        /// Pid and OrderIndex are copied into DeviceModel only when the value actually changes.
        /// Level is never copied and stays local to the tree item.
        /// </summary>
        public override string Pid
        {
            get => _pid;
            set
            {
                if (SetProperty(ref _pid, value))
                {
                    if (DeviceModel != null)
                    {
                        DeviceModel.DeviceGroupId = value;
                    }
                }
            }
        }


        /// <summary>
        /// Name is read straight from the model, so a change to AliasName shows only after
        /// NotifyDevicePropertiesChanged. Writes to Name go to the empty base setter.
        /// </summary>
        public override string Name => DeviceModel?.AliasName ?? "";

        private int _orderIndex;
        public override int OrderIndex
        {
            get => _orderIndex;
            set
            {
                if (SetProperty(ref _orderIndex, value))
                {
                    if (DeviceModel != null)
                    {
                        DeviceModel.OrderIndex = value;
                    }
                }
            }
        }

        private int _level;

        public override int Level
        {
            get => _level;
            set
            {
                SetProperty(ref _level, value);
            }
        }

        /// <summary>
        /// For a device, Expand is kept only on the tree item and is never written to DeviceModel.
        /// </summary>
        private bool _expand = false;

        public override bool Expand
        {
            get => _expand;
            set
            {
                SetProperty(ref _expand, value);
            }
        }

        private bool _autoLogin;

        public bool AutoLogin
        {
            get => _autoLogin;
            set
            {
                SetProperty(ref _autoLogin, value);
            }
        }

        public override string ProductName => DeviceModel?.ProductName ?? "";

        private string _resolution = "";
        public override string Resolution
        {
            get => _resolution;
            set
            {
                SetProperty(ref _resolution, value);
            }
        }

        public override DateTime CreatedTime { get => DeviceModel?.CreatedTime ?? DateTime.Now; set => DeviceModel.CreatedTime = value; }
        public override DateTime UpdateTime { get => DeviceModel?.UpdateTime ?? DateTime.Now; set => DeviceModel.UpdateTime = value; }

        /// <summary>
        /// Falls back to "---" when there is no model or no address, unlike the empty string that
        /// groups return.
        /// </summary>
        public override string IpAddress => DeviceModel?.IpAddress ?? "---";

        private DeviceStatus _status;

        public override DeviceStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public override string SN => DeviceModel?.Sn ?? "---";

        public override string Version => DeviceModel?.Version?.SystemVersionName ?? "---";

        /// <summary>
        /// 通知设备属性已更改，触发UI更新
        /// 用于更新设备名称等动态属性
        /// </summary>
        public void NotifyDevicePropertiesChanged()
        {
            // These four properties are computed from DeviceModel and have no backing field. They
            // therefore need explicit change notifications after the model is updated.
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(IpAddress));
            RaisePropertyChanged(nameof(ProductName));
            RaisePropertyChanged(nameof(Version));
        }
    }
}
