/*
 * Holds a device serial number, a name, a timestamp taken from DateTime.Now at construction and a
 * list of MonitorInfo readings that starts empty.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
namespace Brireria.UI.MonitorControl.Models
{
    public class MonitorDeviceInfo : ViewModelBase
    {
        public string Sn { get; set; }
        public string DeviceName { get; set; }
        public DateTime CurrentDateTime { get; set; } = DateTime.Now;
        public List<MonitorInfo> MonitorInfos { get; set; } = new List<MonitorInfo>();
    }
}
