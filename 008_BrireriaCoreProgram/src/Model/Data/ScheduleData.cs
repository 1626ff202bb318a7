using System;
using System.Collections.ObjectModel;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// A schedule: which programs play when on one device, one Schedule2Playlist per entry.
/// </summary>
public class ScheduleData
{
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    public int Id { get; set; }

    public string Name { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public string DeviceSn { get; set; }

    public string Series { get; set; }

    public string Equipment { get; set; }

    public string Remark { get; set; }

    public long FileSize { get; set; }

    /// <summary>
    /// Start time kept by schedules made with older versions.
    /// </summary>
    public string OldStartTime { get; set; }

    public DateTime DesktopCreateTime { get; set; } = DateTime.Now;

    public DateTime DesktopUpdateTime { get; set; } = DateTime.Now;

    public ObservableCollection<Schedule2Playlist> RelationList { get; set; } = new();
}
