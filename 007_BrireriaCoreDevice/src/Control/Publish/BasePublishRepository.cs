/*
 * Fetches the gateway's supported fonts and then its font upload path, and stores both in
 * protected fields for derived publish repositories. Control then returns through the
 * transferNextFile callback. The two gateway GETs run strictly in sequence, because CheckFontPath
 * is started from inside CheckFontFile's success callback. Each failure branch logs and still
 * calls transferNextFile, so the publish flow continues without font data.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Control.JTTraffic;
using Brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.Publish;
public abstract class BasePublishRepository(DeviceModel deviceModel) : JTRepository(deviceModel)
{
    protected string _uploadFontPath = string.Empty;
    protected List<FontItem> _supportFonts = new();

    protected void CheckFontFile(Action transferNextFile)
    {
        // The list is cleared up front, so a failed lookup leaves it empty rather than holding
        // fonts from an earlier call.
        _supportFonts.Clear();
        GatewayProtocol.Instance.GetAsync<FontData>(gatewayProtocolResultData =>
        {
            if (gatewayProtocolResultData.IsSuccess)
            {
                var fontData = gatewayProtocolResultData.Data;
                if (fontData != null)
                {
                    CheckFontPath(fontData.SupportFonts, transferNextFile);
                    return;
                }
            }
            NLogHelper.LogError($"{DeviceModel.Sn} GetSupportFonts {gatewayProtocolResultData.Code} {gatewayProtocolResultData.OriginalData}");
            transferNextFile();
        }, DeviceModel, "/terminal/core/v1/font/support");
    }

    protected void CheckFontPath(List<FontItem>? supportFonts, Action transferNextFile)
    {
        GatewayProtocol.Instance.GetAsync<FontPathData>(gatewayProtocolResultData =>
        {
            if (gatewayProtocolResultData.IsSuccess)
            {
                var fontData = gatewayProtocolResultData.Data;
                if (fontData != null)
                {
                    // These fields are assigned only when both requests succeed. A null path
                    // becomes an empty string, and a null font list becomes a new empty list.
                    _uploadFontPath = fontData.FontPath ?? string.Empty;
                    _supportFonts = supportFonts ?? new List<FontItem>();
                    transferNextFile();
                    return;
                }
            }
            NLogHelper.LogError($"{DeviceModel.Sn} GetSupportFonts {gatewayProtocolResultData.Code} {gatewayProtocolResultData.OriginalData}");
            transferNextFile();
        }, DeviceModel, "/terminal/core/v1/font/path");
    }
}
