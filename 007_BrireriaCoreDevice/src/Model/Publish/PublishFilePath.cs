using Brireria.Core.Device.Models.Publish;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// Local file locations that make up one publish package.
/// </summary>
public class PublishFilePath
{
    public string ConstraintsFilePath { get; set; }
    /// <summary>
    /// 节目单在文件
    /// </summary>
    public string PlaylistFilePath { get; set; }
    /// <summary>
    /// 节目在文件
    /// </summary>
    public string PlaySolutionFilePath { get; set; }
    /// <summary>
    /// 节目关系文件路径
    /// </summary>
    public string PlaySolutionRelationFilePath { get; set; }  
    /// <summary>
    /// 计划表在文件路径
    /// </summary>
    public string PlanlistFilePath { get; set; }
    /// <summary>
    /// 素材在文件
    /// </summary>
    public List<SolutionItemInfo> FileInfoList { get; set; }
    /// <summary>
    /// FileInfo列表（文件名，文件大小，文件路径）
    /// </summary>
    public List<FileInfo> mediaList { get; set; }
    /// <summary>
    /// IsImageText
    /// </summary>
    public bool IsImageText { get; set; }
    /// <summary>
    /// Flag passed along with the publish paths. The name is kept as written.
    /// </summary>
    public bool ParagrapSettingSupport { get; set; }

    /// <summary>
    /// 机型ID
    /// </summary>
    public string ModelId { get; set; }
    /// <summary>
    /// 时差0 中欧 -8 香港 8 美国檀香山 -13日韩 
    /// </summary>
    public int Offset { get; set; }
};
