/*
 * Result codes from JT translation. ConvertJTProtocol continues only on Success (0), and any other
 * value aborts the conversion.
 */
namespace Brireria.Core.Program.JtProgram
{
    public enum JtTranslatorCode
    {
        Success = 0,
        PageDurationIsNull = 1,
        IsNotPlayListData = 2,
        IsNotPageData = 3,
        OriginalDataSourceIsNull = 4,
        IsNotWidgetData = 5,
        WidgetContainerError = 6,
        RepeatCountIsNull = 7,
        LayoutError = 8,
        DataSourceIsNull = 9
    }
}
