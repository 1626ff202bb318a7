/*
 * Holds a time zone's Id, Name and Gmt strings. The properties only read and write their backing
 * fields, raise no change notification and start as null.
 */
namespace Brireria.UI.MonitorControl.ViewModel.Time
{
    /// <summary>
    /// UI 层使用的轻量时区数据对象。
    /// </summary>
    public class TimeZoneForUI
    {
        private string _id;

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private string _gmt;

        public string Gmt
        {
            get => _gmt;
            set => _gmt = value;
        }

        public TimeZoneForUI()
        {
        }
    }
}
