using System;
using brireria.Core.Device.Model.Publish.Enum;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 方案列表信息
/// </summary>
public class BaseSolutionDiscription
{
    /// <summary>
    /// 方案标识符
    /// </summary>
    public string Identifier;

    /// <summary>
    /// 显示名称
    /// </summary>
    public string Name { get; set; }
}

/// <summary>
/// 方案
/// </summary>
public class SolutionDiscription: BaseSolutionDiscription
{

    /// <summary>
    /// 缩略图
    /// </summary>
    public string ThumbnailUrl { get; set; }

    /// <summary>
    /// 是否播放中
    /// </summary>
    public PlayState PlayState { get; set; }
}

/// <summary>
/// 申请的方案项
/// </summary>
public class AppliedSolutionItem : BaseSolutionDiscription
{
    /// <summary>
    /// 是否已存在
    /// </summary>
    public bool AlreadyExisted { get; set; }
    /// <summary>
    /// 文件上传地址
    /// </summary>
    public string UploadUrl { get; set; }

}

/// <summary>
/// 确认的方案项
/// </summary>
public class ConfirmedSolutionItem
{

    /// <summary>
    /// 标识
    /// </summary>
    public string Identifier;

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 类型
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public SolutionType Type { get; set; }

    /// <summary>
    /// 方案列表文件上传地址
    /// </summary>
    public string PlanListUrl { get; set; }

    /// <summary>
    /// 缩略图上传地址
    /// </summary>
    public string ThumbnailUrl { get; set; }
}
