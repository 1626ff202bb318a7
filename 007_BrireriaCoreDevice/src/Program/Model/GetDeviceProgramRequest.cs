using System.Collections.Generic;

namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 分页读取终端节目列表的请求参数（页码从 1 开始，每页 20 条，可按名称关键字过滤）
/// </summary>
public class GetDeviceProgramRequest
{
    public int? Page { get; set; } = 1;

    public int PageSize { get; set; } = 20;

    public string CompleteKeyword { get; set; }

    /// <summary>
    /// 转成查询参数；关键字为空时不带
    /// </summary>
    public static Dictionary<string, string> ToDictionary(GetDeviceProgramRequest request)
    {
        // A null request throws here. ToDictionary does not check for it.
        var result = new Dictionary<string, string>
        {
            ["page"] = (request.Page ?? 1).ToString(),
            ["pageSize"] = request.PageSize.ToString()
        };
        if (!string.IsNullOrEmpty(request.CompleteKeyword))
        {
            result["completeKeyword"] = request.CompleteKeyword;
        }
        return result;
    }
}
