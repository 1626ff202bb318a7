// Stand-in for the Microsoft.Office.Interop.Excel primary interop assembly (not served by the
// package registry): the members the program calls, declared as IDispatch-only COM interfaces.
// `new Application()` starts the installed spreadsheet application through its COM class
// (ProgID Excel.Application), and every call goes to it late-bound by member name, as the
// interop assembly's calls would; without such an application, creating it throws the same
// COMException (class not registered) that the callers handle.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    // IDispatch's IID: every automation object answers to it, and the calls are made by name.
    internal static class Iid
    {
        public const string IDispatch = "00020400-0000-0000-C000-000000000046";
    }

    [ComImport, Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        bool DisplayAlerts { get; set; }

        Workbooks Workbooks { get; }

        void Quit();
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks
    {
        Workbook Open(string Filename);
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        Sheets Sheets { get; }

        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets
    {
        object this[object Index] { get; }
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        PageSetup PageSetup { get; }

        Range UsedRange { get; }

        Range Cells { get; }

        /// <summary>The sheet's Range property (dispatch id 197), which takes the two corner cells.</summary>
        [DispId(197)]
        Range get_Range(object Cell1, [Optional] object Cell2);
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PageSetup
    {
        object Zoom { get; }

        double LeftMargin { get; }

        double RightMargin { get; }

        double TopMargin { get; }

        double BottomMargin { get; }

        double HeaderMargin { get; }

        double FooterMargin { get; }
    }

    [ComImport, Guid(Iid.IDispatch), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        object this[object RowIndex, [Optional] object ColumnIndex] { get; }

        Range Rows { get; }

        Range Columns { get; }

        int Count { get; }

        int Row { get; }

        int Column { get; }

        Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt,
            [Optional] object SearchOrder, XlSearchDirection SearchDirection = XlSearchDirection.xlNext);

        object CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlScreen, XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture);
    }

    public enum XlFindLookIn
    {
        xlFormulas = -4123,
        xlComments = -4144,
        xlValues = -4163
    }

    public enum XlSearchOrder
    {
        xlByRows = 1,
        xlByColumns = 2
    }

    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2
    }

    public enum XlPictureAppearance
    {
        xlScreen = 1,
        xlPrinter = 2
    }

    public enum XlCopyPictureFormat
    {
        xlBitmap = 2,
        xlPicture = -4147
    }
}
