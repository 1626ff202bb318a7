using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 埋点事件名称枚举
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TrackingEventName
    {
        /// <summary>
        /// 软件启动
        /// </summary>
        pjlpc_start,
        
        /// <summary>
        /// 软件退出
        /// </summary>
        pjlpc_exit,
        
        /// <summary>
        /// 点击主页Tab
        /// </summary>
        pjlpc_home_tab_click,
        
        /// <summary>
        /// 连接终端
        /// </summary>
        pjlpc_connect_terminal,
        
        /// <summary>
        /// 云屏幕终端控制
        /// </summary>
        pjlpc_terminal_control,
        
        /// <summary>
        /// 发布/调度相关操作
        /// </summary>
        pjlpc_publish,
        
        /// <summary>
        /// 超级节目页面操作
        /// </summary>
        pjlpc_super_program,
        
        /// <summary>
        /// 节目管理门户页面操作
        /// </summary>
        pjlpc_program_management,
        
        /// <summary>
        /// 设置页面操作
        /// </summary>
        pjlpc_settings,
        
        /// <summary>
        /// 点击设备Tab占击操作
        /// </summary>
        pjlpc_device_tab_click,
        
        /// <summary>
        /// 终端连接列表
        /// </summary>
        pjlpc_connect_list,
        
        /// <summary>
        /// 登录退登
        /// </summary>
        pjlpc_login,
        
        /// <summary>
        /// ai创作页面操作
        /// </summary>
        pjlpc_ai_creation,
        
        /// <summary>
        /// 分组操作
        /// </summary>
        pjlpc_screengroup,
       
        /// <summary>
        /// 搜索
        /// </summary>
        pjlpc_search,

        /// <summary>
        /// 混合媒体类型发布页面操作
        /// </summary>
        pjlpc_publish_mediatype,

        /// <summary>
        /// 混合媒体类型管理门户页面操作
        /// </summary>
        pjlpc_mediatype_manager,

        /// <summary>
        /// 任务中心
        /// </summary>
        pjlpc_task_centre,
    }
}
