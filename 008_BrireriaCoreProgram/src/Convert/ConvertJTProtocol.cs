/*
 * Builds the JT-protocol form of a playlist. A JtProgram sized from the playlist's width and
 * height first translates the playlist into its traffic model, then emits one protocol string.
 * That string becomes the only DesUnit in Planlist.Playlists. The media list, interrupt data,
 * thumbnails and flag parameters are not read. ToObj only logs.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.JtProgram;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Data;
using brireria.Core.Device.Model.Publish;

namespace Brireria.Core.Program.Convert;

public class ConvertJTProtocol : BaseConvertProtocol
{
    public override Planlist ToJson(PlayListData PlayListModel, DeviceModel deviceModel, ref List<DesUnit> mediaList,
        InterruptData? insetData = null, List<brireria.Core.Device.Model.Publish.FileInfo>? pageThumbnailList = null, bool isExport = false,
        bool isLower = false, bool isUDiskPlay = false, bool isPreview = false)
    {

        NLogHelper.LogInfo("Enter ConvertJTProtocol ToJson");
        Planlist planlist = new Planlist();
        var jtProgram = new JtProgram.JtProgram((int)PlayListModel.Width, (int)PlayListModel.Height);
        var code = jtProgram.ToTrafficModel(PlayListModel);
        // Any code other than Success logs an error and returns null instead of a Planlist, so
        // callers must handle a null result.
        if (code != JtTranslatorCode.Success)
        {
            NLogHelper.LogError(LogModuleType.ProgramManager, $"JtProgram.ToTrafficModel error:{code}");
            return null;
        }

        var list = new List<DesUnit>()
        {
            new DesUnit { Protocol = jtProgram.ToTrafficProtocol() }
        };
        planlist.Playlists = list;
        return planlist;
    }

    public override void ToObj(string Json)
    {
        NLogHelper.LogInfo("Enter ConvertJTProtocol ToObj");
    }
}
