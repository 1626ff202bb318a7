/*
 * Queries WMI for hardware identifiers: the first processor's ProcessorId, or an empty string if
 * the query throws, and the serial number of the physical disk media.
 */
using System.Management;

namespace Brireria.Base.Utils.Helper;

public static class CPUHelper
{
    public static string Get_CPUID()
    {
        try
        {
            ManagementClass cimobject = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = cimobject.GetInstances();
            string strCpuID = null;
            foreach (ManagementObject mo in moc)
            {
                strCpuID = mo.Properties["ProcessorId"].Value.ToString();
                mo.Dispose();
                break;
            }
            return strCpuID;

        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// 获取硬盘ID
    /// </summary>
    /// <returns></returns>
    public static string GetDiskID()
    {
        string id = null;
        try
        {
            ManagementClass cimobject = new ManagementClass("Win32_PhysicalMedia");
            ManagementObjectCollection moc = cimobject.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Each iteration overwrites id, so the trimmed serial of the last enumerated
                // medium is returned; an exception keeps whatever was read before it, which is
                // null if nothing was read.
                id = mo.Properties["SerialNumber"].Value.ToString().Trim();
            }
        }
        catch (Exception)
        {
        }
        return id;
    }
}
