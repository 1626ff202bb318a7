/*
 * Publish check error kinds with explicit values 0 to 11, so the numbers stay fixed even if
 * members are reordered.
 */
namespace Brireria.Core.Program.ProgramCheck.Models
{
    public enum PublishErrorType
    {
        OverSpec = 0,
        UnSupportHDMI = 1,
        UnSupportNoEnvironmentMedia = 2,
        MediaNotExist = 3,
        PageExistEmpty = 4, //页面上存在空白添加控件
        WidgetExistEmpty = 5,
        ScheduleProgramNotExist = 6,
        HtmlAddressIsEmpty = 7,
        StreamMediaAddressIsEmpty = 8,
        RssAddressIsEmpty = 9,
        OfficeAnalysisFailed = 10,
        OfficeAnalysisInProgress = 11
    }
}
