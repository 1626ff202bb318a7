using Newtonsoft.Json;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 调用开始传输返回的数据
/// </summary>
public struct StartTransferResponseData
{
    /// <summary>
    /// 错误信息
    /// </summary>
    public string error;

    /// <summary>
    /// 是否可以传输
    /// </summary>
    public  bool canTranster;

    /// <summary>
    /// 错误码(0不能传输1获取设备信息失败2透传请求拒绝传输3密码错误4空间位置失败5空间名字失败，6空间类型失败7插入任务失败8设置传输状态失败9智能要求密码10获取音亮控制状态失败)
    /// </summary>
    public int errorCode;
    /// <summary>
    /// 媒体信息
    /// </summary>
    [JsonProperty("mediaInfo")]
    public MediaInfo MediaInfo { get; set; }

    /// <summary>
    /// 媒体文件上传地址
    /// </summary>
    public string uploadMediaUrl;

    /// <summary>
    /// 申请的方案项
    /// </summary>
    public AppliedInfos appliedInfos;


    /// <summary>
    /// 空间信息
    /// </summary>
    public List<DirectoryInfo> directoryInfos;

    /// <summary>
    /// 校验后需要重新上传的文件列表
    /// </summary>
    public List<string> checkFiles;

};

/// <summary>
/// 媒体信息
/// </summary>
public class MediaInfo
{
    /// <summary>
    /// 文件格式
    /// </summary>
    public string type { get; set; }

    /// <summary>
    /// 文件上传地址
    /// </summary>
    public string uploadMediaUrl { get; set; }
}
