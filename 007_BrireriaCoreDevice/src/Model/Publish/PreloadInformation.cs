using brireria.Core.Device.Model.Publish.Enum;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// Publish request settings. TotalSize starts at 1024 until the caller sets it.
/// </summary>
public class PreloadInformation
{
    /// <summary>
    /// 是否正在播放
    /// </summary>
    public bool IsPlayImmediately { get; set; }
    //非必填项
    /// <summary>
    /// 文件类型
    /// </summary>
    public SolutionType Type { get; set; }//必填项
    /// <summary>
    /// 传输总大小
    /// </summary>
    public long TotalSize { get; set; } = 1024;//必填项

    /// <summary>
    /// 列表标识符
    /// </summary>
    public string Identifier { get; set; }//必填项
    /// <summary>
    /// 指定传输到的位置
    /// </summary>
    public StorageDeviceType AssignedStorage;//非必填项
    /// <summary>
    /// 是否本地播放
    /// </summary>
    public bool Local { get; set; }//非必填项
    /// <summary>
    /// 发布方案信息
    /// </summary>
    public BaseSolutionDiscription PlaySolution;//必填项

    /// <summary>
    /// TotalSize and Local are not set here, so they keep their defaults of 1024 and false.
    /// </summary>
    public PreloadInformation(string identifier, StorageDeviceType assignedStorage, SolutionType type, BaseSolutionDiscription solutionList, bool playImmediately = true)
    {
        IsPlayImmediately = playImmediately;
        Identifier = identifier;
        AssignedStorage = assignedStorage;
        Type = type;
        PlaySolution = solutionList;
    }
}
