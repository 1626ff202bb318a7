/*
 * Widget panel tabs, numbered from Media as 0 in declared order.
 */
namespace Brireria.UI.Program.Models
{
    public enum WidgetTabType
    {
        Media = 0,
        Text,
        Other,
        Document,
        Table
    }
}
