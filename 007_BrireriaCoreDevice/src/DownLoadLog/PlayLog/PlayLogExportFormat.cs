/*
 * Play-log export formats; the explicit values 0 and 1 fix their integer form.
 */
namespace Brireria.Core.Device.DownLoadLog.PlayLog
{
    public enum PlayLogExportFormat
    {
        Xls = 0,
        Csv = 1
    }
}
