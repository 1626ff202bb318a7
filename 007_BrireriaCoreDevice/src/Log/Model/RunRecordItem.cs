using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 运行日志项数据
    /// </summary>
    public class RunRecordItem
    {
        /// <summary>
        /// 记录时间：服务端记录数据库时生成的时间戳
        /// 注意：这是数据入库时间，非实际操作发生时间
        /// 实际操作时间请使用 CurrentTime 字段
        /// 展示方式：
        /// - 默认展示 CurrentTime（实际操作时间）
        /// - 若需对比入库时间差异，可单独添加入库时间列
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        /// <summary>
        /// 时区 ID（IANA 时区标识，如 Asia/Shanghai、America/New_York）
        /// 用于转换 CurrentTime 到对应时区的本地时间展示
        /// </summary>
        [JsonProperty("timezone")]
        public string? Timezone { get; set; }

        /// <summary>
        /// 设备当前本地时间字符串（格式：yyyy-MM-dd HH:mm:ss）
        /// 展示方式：
        /// - 优先展示 CurrentTime（实际操作时间）
        /// - 若需对比入库时间差异，可使用 Timestamp
        /// </summary>
        [JsonProperty("currentTime")]
        public string? CurrentTime { get; set; }

        /// <summary>
        /// 日志类型：1-表示设备日志，2-表示运行日志
        /// </summary>
        [JsonProperty("recordType")]
        public int RecordType { get; set; }

        /// <summary>
        /// 操作类型（RecordType=1 有效，对应 exec 接口 type 字段）：
        /// - 0: 系统接口
        /// - 1: UI 接口
        /// </summary>
        [JsonProperty("type")]
        public int? Type { get; set; }

        /// <summary>
        /// 操作动作（RecordType=1 有效，对应 exec 接口 action 字段）：
        /// 当 Type=0 系统接口时：
        /// - 设备重启=1，设备开机=9，横竖屏操作=101，文件上传=102
        /// - GPIO开关=103，设置ADB开关=104，程序保活监测=106
        /// - 设备音量设置=107，设备开发者模式=108，系统程序崩溃=110
        /// - 设备WIFI连接类结果=111，SN码烧录=112，蓝牙名称修改=113
        /// - 设备MAC地址修改=114，T18设备RTC时钟状态=115
        /// - 设备RTC时钟修复=116，设备SSID连接类结果=117
        /// - 设备CPU指标日志=118，设备RAM指标日志=119
        /// - 设置日志目录相关操作类型=120，设备初始化开机SN号码为空=121
        /// - 进程启动停止操作=122，设备4G等级=123
        /// 当 Type=1 UI接口时：
        /// - 远程截屏=0，远程控制=2 等（参考 TerminalExecUiType）
        /// </summary>
        [JsonProperty("action")]
        public int? Action { get; set; }

        /// <summary>
        /// 子操作类型（RecordType=1 有效，对应 subType 字段），用于明确操作的具体项目：
        /// 当操作类型=122 进程启动停止操作时：
        /// - <see cref="RunLogType.BasicProgramException"/> 基础版退出
        /// - <see cref="RunLogType.BasicProgramStart"/> 基础版启动
        /// - <see cref="RunLogType.AdvancedProgramException"/> 进阶版退出
        /// - <see cref="RunLogType.AdvancedProgramStart"/> 进阶版启动
        /// </summary>
        [JsonProperty("subAction")]
        public int? SubAction { get; set; }

        /// <summary>
        /// 操作附加类型（RecordType=1 有效），补充说明操作的来源或方式：
        /// - 卡片=1, IO=2, ADB=3, DOWNLOADFINISH=4, 远程下发=5, 保活=6
        /// - 手动升级=7, 远程升级=8, 启动云=9, 连接=10, WEBSOCKET=11, 同步=12
        /// - 远程=13, ONCEDOWNLOADFINISH=14, TFTP=15, 截屏=16, 视频流远程=17
        /// - 节能模式=18, 回放=19, 局域网=20, 自动加载=21, 命令行=22, 系统崩溃=23
        /// - SCP下载=24, 坐标模式=25, 低40位SN烧录=26, 整体SN烧录=27
        /// - INI存储SN=28, 节目下载成功=29
        /// </summary>
        [JsonProperty("detail")]
        public int? Detail { get; set; }

        /// <summary>
        /// 操作设定类型（RecordType=1 有效，对应 setType 字段）：
        /// 1: WIFI 类型
        /// 2: WIFI 开关
        /// 3: 亮度
        /// 4: CC 模式
        /// 5: 分辨率
        /// 6: 未知设置
        /// 7: 4G 日志记录
        /// 8: 4G 日志清除
        /// 9: 4G 日志上报
        /// 10: 4G 实况记录
        /// 11: 4G 实况停止
        /// 12: 4G 实况下载
        /// 13: 扰流器温度
        /// 14: 扰流器状态
        /// 15: 板卡版本
        /// </summary>
        [JsonProperty("setType")]
        public int? SetType { get; set; }

        /// <summary>
        /// 日志类型的值：左边2字节为值类型，0x00代表数值类型，0x01代表字符类型；右边2字节为值，类型为int32_t
        /// </summary>
        [JsonProperty("value")]
        public string? Value { get; set; }

        /// <summary>
        /// 操作结果（RecordType=1 有效）：0=失败，1=成功，2=无效结果
        /// </summary>
        [JsonProperty("result")]
        public int? Result { get; set; }

        /// <summary>
        /// 进程列表（RecordType=1，Action=122 进程相关操作有效）
        /// </summary>
        [JsonProperty("processList")]
        public ProcessList? ProcessList { get; set; }

        /// <summary>
        /// 操作来源（RecordType=2 有效）：WEB=网页, PACK=远程, PAIR=绑定, TERM=本机
        /// </summary>
        [JsonProperty("operatorSource")]
        public string? OperatorSource { get; set; }

        /// <summary>
        /// 操作人登录类型（RecordType=2 有效）：
        /// 0=WEB, 2=MOBILE, 3=PAD
        /// </summary>
        [JsonProperty("operatorLoginType")]
        public int? OperatorLoginType { get; set; }

        /// <summary>
        /// 操作平台版本（RecordType=2 有效）：例如 v1.0, v2.0 或服务器版本号
        /// </summary>
        [JsonProperty("operatorPlatformVersion")]
        public string? OperatorPlatformVersion { get; set; }

        /// <summary>
        /// 日志记录唯一标识（UUID 字符串）
        /// </summary>
        [JsonProperty("recordUuid")]
        public string? RecordUuid { get; set; }

        /// <summary>
        /// 云端上报状态：0=未上报, 1=已上报
        /// </summary>
        [JsonProperty("cloudReportState")]
        public int CloudReportState { get; set; }

        /// <summary>
        /// 扩展字段（JSON 字符串）
        /// </summary>
        [JsonProperty("extJson")]
        public string? ExtJson { get; set; }

        /// <summary>
        /// 日志来源：0=内部生成，1=扩展同步（如运行日志从 MCU 扩展获取）
        /// 用于区分运行日志来源于本地产生还是从扩展模块同步
        /// 资源字典中的访问键为 "RecordSource_0"（内部生成）和 "RecordSource_1"（扩展同步）
        /// </summary>
        [JsonProperty("commandSource")]
        public int? CommandSource { get; set; }
    }

    /// <summary>
    /// 进程列表
    /// </summary>
    public class ProcessList
    {
        /// <summary>
        /// 进程
        /// </summary>
        [JsonProperty("process")]
        public int? Process { get; set; }

        /// <summary>
        /// 进程状态
        /// </summary>
        [JsonProperty("processState")]
        public int? ProcessState { get; set; }
    }
}
