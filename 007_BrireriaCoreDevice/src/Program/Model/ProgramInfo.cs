using System.Collections.Generic;
using brireria.Core.Device.Model.Publish;

namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 终端上的一个节目/排程/局部更新项，按小写属性名序列化
/// </summary>
public class ProgramInfo
{
    public string identifier { get; set; }

    public string name { get; set; }

    public string thumbnailUrl { get; set; }

    public string type { get; set; }

    public int statusCode { get; set; }

    public ProgramSource source { get; set; }

    public bool isSupportMd5Checkout { get; set; }

    public DeviceProgramType programType { get; set; }

    public programInfoData programBaseInfo { get; set; }
}

/// <summary>
/// 节目详情（按节目 id 查询）
/// </summary>
public class ProgramInfoData
{
    public ProgramInfo programInfo { get; set; }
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
