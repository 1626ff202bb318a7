using Brireria.Base.Log;
using System;
using System.Collections.Generic;
using System.Management;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Names of the display adapters the system reports (WMI Win32_VideoController).
/// </summary>
public static class GpuInfoHelper
{
    /// <summary>
    /// Empty when the query fails or WMI is not available.
    /// </summary>
    public static List<string> GetGpuNames()
    {
        var names = new List<string>();
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
            foreach (var item in searcher.Get())
            {
                using (item)
                {
                    var name = item["Name"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        names.Add(name);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("GetGpuNames failed", ex);
        }
        return names;
    }
}
