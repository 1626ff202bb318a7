namespace Brireria.Bll.Model.Program;

/// <summary>
/// 设备节目模型
/// </summary>
public class DeviceProgramModel
{
    public int page { get; set; }
    public int pageSize { get; set; }
    /// <summary>
    /// 通知来源（0：发布查看，1：播放反馈，2：节目管理-发布任务--wall节目，3：立即调用）
    /// </summary>
    public int source { get; set; }
    /// <summary>
    /// 来源标识
    /// 立即调用传-1
    /// 节目管理-发布任务--wall节目传程序管理的当前执行的播出列表Id
    /// </summary>
    public string? sourceList { get; set; }
    public string? keyWord { get; set; }
    public int sortType { get; set; }
    public string? sortOrder { get; set; }

}
