namespace Brireria.Core.Device.Models.Publish
{
    /// <summary>
    /// Json 文件类型
    /// </summary>
    public enum JsonFileType
    {
        /// <summary>
        /// 清单文件 
        /// </summary>
        PlaylistFile = 1,

        /// <summary>
        /// 节目组文件 
        /// </summary>
        PlaySolutionFile = 2,

        /// <summary>
        /// 节目列表文件 
        /// </summary>
        PlanListFile = 3,

        /// <summary>
        /// 节目组清单关系文件 
        /// </summary>
        PlaySolutionRelationFile = 4,

        /// <summary>
        /// 节目计划文件 
        /// </summary>
        ScheduleFile = 5,

        /// <summary>
        /// 音量文件 
        /// </summary>
        AudioFile = 6,
    }
}
