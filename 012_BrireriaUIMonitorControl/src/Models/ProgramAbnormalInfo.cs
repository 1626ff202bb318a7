/*
 * Holds one program's abnormal entries with its serial, program and device names; CurrentDateTime
 * defaults to the local time at construction.
 */
using System;
using System.Collections.Generic;

namespace Brireria.UI.MonitorControl.Models
{
    public class ProgramAbnormalInfo
    {
        public string Sn { get; set; }
        public string? ProgramName { get; set; }
        public string? DeviceName { get; set; }
        public DateTime CurrentDateTime { get; set; } = DateTime.Now;
        public List<ProgramAbnormalMode> ProgramAbnormalModes { get; set; } = new List<ProgramAbnormalMode>();
    }
}
