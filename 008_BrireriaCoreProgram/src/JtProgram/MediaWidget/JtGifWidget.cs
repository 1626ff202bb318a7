/*
 * Turns a WidgetData into one gif protocol line that names only the file; ToTrafficModel must
 * succeed first, or GifName stays null and its slot is written empty.
 */
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using System.IO;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

public class JtGifWidget : JtWidgetContainer
{
    public string? GifName { get; set; }

    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is WidgetData widgetData)
        {
            if (string.IsNullOrWhiteSpace(widgetData.OriginalDataSource))
            {
                NLogHelper.LogInfo("JtGifWidget ToTrafficModel OriginalDataSource is null");
                return JtTranslatorCode.OriginalDataSourceIsNull;
            }

            // Path.GetFileName drops the folder, so "media/a/loop.gif" becomes "loop.gif".
            GifName = Path.GetFileName(widgetData.OriginalDataSource);
            return JtTranslatorCode.Success;
        }

        NLogHelper.LogInfo("JtGifWidget ToTrafficModel IsNotWidgetData");
        return JtTranslatorCode.IsNotWidgetData;
    }

    public override string ToTrafficProtocol()
    {
        // The trailing 1 and 00000000 are the same for every gif.
        return $"gif{Z}={X},{Y},{W},{H},{GifName},{Duration},1,00000000\r\n";
    }
}
