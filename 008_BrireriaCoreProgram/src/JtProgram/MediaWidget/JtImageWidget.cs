/*
 * Turns a WidgetData into two protocol lines keyed by the same Z: an img line placing the file by
 * its bare name and an imgparam line carrying Duration.
 */
using System.IO;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

public class JtImageWidget : JtWidgetContainer
{
    public string? ImageName { get; set; }

    public override string ToTrafficProtocol()
    {
        return $"img{Z}={X},{Y},{ImageName},0,{W},{H}\r\nimgparam{Z}={Duration}\r\n";
    }

    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is WidgetData widgetData)
        {
            // Whitespace-only sources are rejected like null ones, with OriginalDataSourceIsNull.
            if (string.IsNullOrWhiteSpace(widgetData.OriginalDataSource))
            {
                NLogHelper.LogInfo("JtImageWidget ToTrafficModel OriginalDataSource is null");
                return JtTranslatorCode.OriginalDataSourceIsNull;
            }

            // Only the file name, without its folder, is written to the protocol.
            ImageName = Path.GetFileName(widgetData.OriginalDataSource);
            return JtTranslatorCode.Success;
        }

        NLogHelper.LogInfo("JtImageWidget ToTrafficModel IsNotWidgetData");
        return JtTranslatorCode.IsNotWidgetData;
    }
}
