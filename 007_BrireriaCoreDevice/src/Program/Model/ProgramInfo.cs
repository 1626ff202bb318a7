using System.Collections.Generic;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 终端上的一个节目/排程/局部更新项，按小写属性名序列化
/// </summary>
public class ProgramInfo
{
    public string identifier { get; set; }

    /// <summary>
    /// 节目 id，与播放事件（play_event）的 id 对应
    /// </summary>
    public string id { get; set; }

    public string name { get; set; }

    public string thumbnailUrl { get; set; }

    public string type { get; set; }

    public int statusCode { get; set; }

    public int source { get; set; }

    public bool isSupportMd5Checkout { get; set; }

    public DeviceProgramType programType { get; set; }

    public ProgramBaseInfo programBaseInfo { get; set; }
}

/// <summary>
/// 节目基本信息
/// </summary>
public class ProgramBaseInfo
{
    public string uuid { get; set; }

    public long size { get; set; }

    public long duration { get; set; }

    public int width { get; set; }

    public int height { get; set; }

    public long publishTime { get; set; }

    public bool isSchedule { get; set; }
}

/// <summary>
/// 节目详情（按节目 id 查询）：节目在终端上的目录、方案文件与素材位置
/// </summary>
public class ProgramInfoData
{
    public string identifier { get; set; }

    public string name { get; set; }

    /// <summary>
    /// 节目所在目录
    /// </summary>
    public string source { get; set; }

    public string programPath { get; set; }

    public programFiles programFiles { get; set; }

    public List<MediaPath> MediaPathList { get; set; }
}

/// <summary>
/// 节目的方案文件：计划表与各类方案文件
/// </summary>
public class programFiles
{
    public string planlist { get; set; }

    public List<ProgramFileInfo> playRelations { get; set; }

    public List<ProgramFileInfo> playSolutions { get; set; }

    public List<ProgramFileInfo> playlists { get; set; }

    public List<ProgramFileInfo> scheduleConstraints { get; set; }
}

/// <summary>
/// 方案文件：文件名、MD5、本地路径
/// </summary>
public class ProgramFileInfo
{
    public string fileName { get; set; }

    public string md5 { get; set; }

    public string filePath { get; set; }
}

/// <summary>
/// 终端节目列表分页结果
/// </summary>
public class DevicePlayListData
{
    public int total { get; set; }

    public List<ProgramInfo> programInfos { get; set; } = new List<ProgramInfo>();
}

/// <summary>
/// 终端节目数量统计
/// </summary>
public class ProgramCountInfo
{
    public int AllCount { get; set; }

    public int ProgramCount { get; set; }

    public int ScheduleCount { get; set; }

    public int PartialUpdateCount { get; set; }
}

/// <summary>
/// 节目数量查询条件，作为 query 参数发送
/// </summary>
public class DeviceProgramCountRequest
{
    /// <summary>
    /// 节目来源，All 表示不限
    /// </summary>
    public ProgramSource Source { get; set; } = ProgramSource.All;

    public static Dictionary<string, string> ToDictionary(DeviceProgramCountRequest? request)
    {
        var dic = new Dictionary<string, string>();
        if (request != null && request.Source != ProgramSource.All)
        {
            dic.Add("source", ((int)request.Source).ToString());
        }
        return dic;
    }
}

/// <summary>
/// 终端压缩节目的结果：压缩包在终端上的路径
/// </summary>
public class ProgramCompressResponse
{
    public string AbsolutePath { get; set; }
}
