/*
 * One row of an IP search result. Serial, index, names and address are fixed at construction. Only
 * IsSelected changes, and it raises a change notice through SetProperty so that a bound check box
 * follows it.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Device.Models
{
    /// <summary>
    /// 按IP搜索到的设备（搜索结果表格中的一行）
    /// </summary>
    public class AppointIpDeviceModel : ViewModelBase
    {
        /// <summary>
        /// Index is supplied by the caller; the model does no numbering of its own.
        /// </summary>
        public AppointIpDeviceModel(string sn, int index, string aliasName, string productName, string ipAddress)
        {
            Sn = sn;
            Index = index;
            AliasName = aliasName;
            ProductName = productName;
            IpAddress = ipAddress;
        }

        public string Sn { get; }

        /// <summary>
        /// 表格中的序号（从1开始）
        /// </summary>
        public int Index { get; }

        public string AliasName { get; }

        public string ProductName { get; }

        public string IpAddress { get; }

        private bool _isSelected;

        /// <summary>
        /// 是否勾选
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
