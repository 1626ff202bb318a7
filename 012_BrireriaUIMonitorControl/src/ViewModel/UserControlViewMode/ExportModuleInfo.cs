/*
 * Pairs an IMEI with a name for export, with each property tagged by a Description attribute
 * holding a key, ExportImei or ExportAlias.
 */
using System.ComponentModel;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class ExportModuleInfo
    {
        public ExportModuleInfo(string imei, string name)
        {
            this.IMEI = imei;
            this.Name = name;
        }

        [Description("ExportImei")]
        public string IMEI { get; set; }

        [Description("ExportAlias")]
        public string Name { get; set; }
    }
}
