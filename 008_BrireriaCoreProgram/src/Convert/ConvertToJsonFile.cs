/*
 * Writes a converted Planlist to disk. Each protocol unit goes to its own file named by the unit's
 * FileName, and the whole Planlist is then serialized as indented JSON into planlist.json beside
 * them. WriteConvertProtocolToFile places everything under a new folder built from Sn, the current
 * local time and a random number from 1 to 999, resolved through
 * CommonFolderHelper.GetPublishPath. ExportConvertProtocolToFile writes straight into the given
 * export path instead. Both return the full path of planlist.json. When Sn is null, the folder
 * path starts at the time stamp.
 */
using System.Security.Cryptography;
using Config;
using Newtonsoft.Json;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.Core.Program.Convert;

public class ConvertToJsonFile
{
    /// <summary>
    /// Fixed name of the index file, written after all unit files.
    /// </summary>
    private const string PlanListFileName = "planlist.json";

    public string Sn { get; set; }

    /// <summary>
    /// 获取加密安全的随机整数
    /// </summary>
    /// <param name="minValue">最小值（包含）</param>
    /// <param name="maxValue">最大值（不包含）</param>
    /// <returns>随机整数</returns>
    private int GetCryptographicallySecureRandomInt(int minValue, int maxValue)
    {
        byte[] randomBytes = new byte[4];
        RandomNumberGenerator.Fill(randomBytes);
        // Maps 4 random bytes into [minValue, maxValue): the remainder lies between -(range-1) and
        // range-1, Math.Abs folds it to 0..range-1, and minValue is added. For (1, 1000), a raw
        // value of -1500 gives -1500 % 999 = -501, then 501, then 502.
        return Math.Abs(BitConverter.ToInt32(randomBytes, 0) % (maxValue - minValue)) + minValue;
    }

    /// <summary>
    /// 将转换出来的协议写入文件中
    /// </summary>
    /// <param name="PlanlistData"></param>
    /// 返回写入的PlanList文件名
    public string WriteConvertProtocolToFile(Planlist PlanlistData)
    {
        //生成一个随机数用来区分发布关联的文件夹
        var publishKey = GetCryptographicallySecureRandomInt(1, 1000);
        var folderPath = Sn ?? "";
        // The date parts are joined with no separators or zero padding, and the random key is
        // appended after the seconds.
        string folder = Path.Combine(folderPath,
            $"{DateTime.Now.Year}{DateTime.Now.Month}{DateTime.Now.Day}{DateTime.Now.Hour}{DateTime.Now.Minute}{DateTime.Now.Second}{publishKey}");

        // The five unit lists are written in a fixed order, schedule constraints first and audio
        // lists last. Each list is iterated directly, so none of them may be null.
        foreach (var unit in PlanlistData.ScheduleConstraints)
            FileManager.WriteToFile(
                CommonFolderHelper.GetPublishPath(unit.FileName,
                    folder), unit.Protocol);
        foreach (var unit in PlanlistData.PlaySolutions)
            FileManager.WriteToFile(
                CommonFolderHelper.GetPublishPath(unit.FileName,
                    folder), unit.Protocol);
        foreach (var unit in PlanlistData.PlayRelations)
            FileManager.WriteToFile(
                CommonFolderHelper.GetPublishPath(unit.FileName,
                    folder), unit.Protocol);
        foreach (var unit in PlanlistData.Playlists)
            FileManager.WriteToFile(
                CommonFolderHelper.GetPublishPath(unit.FileName,
                    folder), unit.Protocol);
        foreach (var unit in PlanlistData.Audiolists)
            FileManager.WriteToFile(
                CommonFolderHelper.GetPublishPath(unit.FileName,
                    folder), unit.Protocol);

        var Result = CommonFolderHelper.GetPublishPath(PlanListFileName,
            folder);
        // Null-valued properties are left out of planlist.json, and the custom contract resolver
        // controls how members are serialized.
        var settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            // 使用自定义的契约解析器
            ContractResolver = new PublishContractResolver()
        };
        var ConvertedPlanlistData = JsonConvert.SerializeObject(PlanlistData, Formatting.Indented, settings);

        // The index is written only after every unit file, so an exception part way through leaves
        // unit files on disk with no planlist.json.
        FileManager.WriteToFile(Result, ConvertedPlanlistData);
        return Result;
    }

    /// <summary>
    /// 将转换出来的协议写入文件夹中
    /// </summary>
    /// <param name="PlanlistData"></param>
    /// <param name="exportPath">导出路径</param>
    /// 返回写入的PlanList文件
    public string ExportConvertProtocolToFile(Planlist PlanlistData, string exportPath)
    {
        //生成一个随机数用来区分发布关联的文件夹
        var publishKey = GetCryptographicallySecureRandomInt(1, 1000);
        var folderPath = Sn ?? "";
        string folder = Path.Combine(folderPath,
            $"{DateTime.Now.Year}{DateTime.Now.Month}{DateTime.Now.Day}{DateTime.Now.Hour}{DateTime.Now.Minute}{DateTime.Now.Second}{publishKey}");

        // Export skips the time-stamped folder and publish-path lookup; each unit goes directly
        // under exportPath, joined with FileName by Path.Combine.
        foreach (var unit in PlanlistData.ScheduleConstraints)
            FileManager.WriteToFile(Path.Combine(exportPath, unit.FileName), unit.Protocol);
        foreach (var unit in PlanlistData.PlaySolutions)
            FileManager.WriteToFile(Path.Combine(exportPath, unit.FileName), unit.Protocol);
        foreach (var unit in PlanlistData.PlayRelations)
            FileManager.WriteToFile(Path.Combine(exportPath, unit.FileName), unit.Protocol);
        foreach (var unit in PlanlistData.Playlists)
            FileManager.WriteToFile(Path.Combine(exportPath, unit.FileName), unit.Protocol);
        foreach (var unit in PlanlistData.Audiolists)
            FileManager.WriteToFile(Path.Combine(exportPath, unit.FileName), unit.Protocol);

        var Result = Path.Combine(exportPath, PlanListFileName);
        var settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new PublishContractResolver()
        };
        var ConvertedPlanlistData = JsonConvert.SerializeObject(PlanlistData, Formatting.Indented, settings);

        FileManager.WriteToFile(Result, ConvertedPlanlistData);
        return Result;
    }

    public ConvertToJsonFile()
    {
    }
}
