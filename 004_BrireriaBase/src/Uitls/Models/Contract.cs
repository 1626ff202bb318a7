/*
 * Holds the numeric codes of a command protocol as compile-time constants. WHAT_ codes name a
 * command group, ACTION_ codes name an operation, TYPE_ codes name a sub-item, and SEQUENCE_ and
 * REPORT_TYPE_ codes cover sequences and reports. Each const value is copied into every caller
 * when that caller is compiled, so changing one means rebuilding every assembly that uses it.
 * Fields are declared as short, byte or int, and numbers repeat both inside and across the groups,
 * so a bare number cannot tell which constant it came from.
 */
namespace Brireria.Base.Uitls.Models
{
    /// <summary>
    /// Sealed and holding only constants, which C# treats as static, so members are read through
    /// the type name, as in Contract.WHAT_LOGIN.
    /// </summary>
    public sealed class Contract
    {
        /// <summary>
        /// Zero is shared with WHAT_LOGIN and ACTION_NOT_USED. The running-log and performance
        /// sequence codes further down share 0x0030 with each other and with WHAT_DIAGNOSE.
        /// </summary>
        public const short SEQUENCE_HEART_BEAT = 0x0000;

        /// <summary>
        /// 登陆
        /// </summary>
        public const short WHAT_LOGIN = 0x0000;

        /// <summary>
        /// 版本
        /// </summary>
        public const short WHAT_VERSION = 0x0001;

        /// <summary>
        /// 特殊操作
        /// </summary>
        public const short WHAT_FILE = 0x0002;

        /// <summary>
        /// 特殊操作
        /// </summary>
        public const short WHAT_HEART_BEAT = 0x0003;

        /// <summary>
        /// 安装卸载app
        /// </summary>
        public const short WHAT_PACKAGE_MANAGER = 0x0004;

        /// <summary>
        /// 更新操作
        /// </summary>
        public const short WHAT_UPDATE = 0x000C;

        /// <summary>
        /// 更新时区
        /// </summary>
        public const short WHAT_TIME_ZONE = 0x0010;

        /// <summary>
        /// wifi热点
        /// </summary>
        public const short WHAT_WIFI_AP = 0x0011;

        /// <summary>
        /// 设置账户密码(Login.WHAT_UPDATE)
        /// </summary>
        public const short WHAT_ACCOUNT = 0x0012;

        /// <summary>
        /// wifi
        /// </summary>
        public const short WHAT_WIFI = 0x0013;

        /// <summary>
        /// 显示器测试显示
        /// </summary>
        public const short WHAT_DISPLAY_TEST = 0x0014;

        /// <summary>
        /// 设备姓名
        /// </summary>
        public const short WHAT_SCREEN_USER_INFO = 0x0015;

        /// <summary>
        /// 设备配置相关:错误处理，重启方式，锁定vnc端口
        /// </summary>
        public const short WHAT_SYS_ADVANCED = 0x0016;

        /// <summary>
        /// 播放审查(Report.WHAT_CHECK_PLAY)
        /// </summary>
        public const short WHAT_CHECK_PLAY = 0x0081;

        /// <summary>
        /// 截图
        /// </summary>
        public const short WHAT_SCREEN_SHOT = 0x0017;

        /// <summary>
        /// 亮度
        /// </summary>
        public const short WHAT_SCREEN_BRIGHTNESS = 0x0018;

        /// <summary>
        /// 色温
        /// </summary>
        public const short WHAT_COLOR_TEMPERATURE = 0x0019;

        /// <summary>
        /// 环境光检测
        /// </summary>
        public const short WHAT_ENV_BRIGHTNESS = 0x001A;

        /// <summary>
        /// 屏幕属性
        /// </summary>
        public const short WHAT_SCREEN_ATTRIBUTE = 0x001B;

        /// <summary>
        /// 调色
        /// </summary>
        public const short WHAT_SCREEN_COLOR_DIFF = 0x001C;

        /// <summary>
        /// 屏幕单元温度
        /// </summary>
        public const short WHAT_SCREEN_UNIT_TEMP = 0x001D;

        /// <summary>
        /// 播放列表
        /// </summary>
        public const short WHAT_PLAYLIST = 0x001E;

        /// <summary>
        /// 电源序列PowerOn/Off
        /// </summary>
        public const short WHAT_SCREEN_POWER = 0x001F;

        /// <summary>
        /// 播放器绑定
        /// </summary>
        public const short WHAT_PLAYER_BINDING = 0x0020;

        /// <summary>
        /// 监控
        /// </summary> 
        public const short WHAT_MONITOR = 0x0021;

        /// <summary>
        /// 以太网配置
        /// </summary>
        public const byte WHAT_ETHERNET = 0x0022;

        /// <summary>
        /// 移动网络
        /// </summary>
        public const byte WHAT_MOBILE_NETWORK = 0x0023;

        /// <summary>
        /// 扫码接收卡片
        /// </summary>
        public const byte WHAT_PICKER_RECEIVER = 0x0024;

        /// <summary>
        /// 卡片icare状态
        /// </summary>
        public const byte WHAT_ICARE_CONFIG = 0x0025;

        /// <summary>
        /// 调音阈值
        /// </summary>
        public const byte WHAT_VOLUME = 0x0026;
        /// <summary>
        /// 是否输出视频
        /// </summary> 
        public const byte WHAT_VIDEO_CONTROL = 0x0027;
        /// <summary>
        /// 以太网模式
        /// </summary>
        public const byte WHAT_ETHERNET_TYPE = 0x002F;

        /// <summary>
        /// 诊断
        /// </summary>
        public const short WHAT_DIAGNOSE = 0x0030;

        /// <summary>
        /// 功能测试
        /// </summary>
        public const byte WHAT_FUNC_TEST = 0x0031;

        /// <summary>
        /// 网络定时
        /// </summary>
        public const byte WHAT_NET_TIMING = 0x0032;

        /// <summary>
        /// 字体管理
        /// </summary>
        public const byte WHAT_FONT = 0x0033;

        /// <summary>
        /// 过程记录
        /// </summary>
        public const byte WHAT_LOG = 0x0035;

        /// <summary>
        /// 支付模式
        /// </summary>
        public const byte WHAT_PAYCONFIG = 0x0040;

        /// <summary>
        /// 自动切片（动态生成分包数据包列表）
        /// </summary>
        public const byte WHAT_TASK_ARRAY = 0x99;

        /// <summary>
        /// Lora配置（有对时信息）
        /// </summary>
        public const byte WHAT_LORA = 0x0046;

        /// <summary>
        /// 产品 / 屏体编号
        /// </summary>
        public const byte WHAT_PRODUCT_DEVICE = 0x0038;

        /// <summary>
        /// 继电器电源开关
        /// </summary>
        public const short WHAT_RELAY_POWER = 0x0052;

        /// <summary>
        /// 打包运行LOG
        /// </summary>
        public const short WHAT_ZIP_RUNNING_LOG = 0x0059;

        /// <summary>
        /// 服务管理
        /// </summary>
        public const byte WHAT_SERVICE_MANAGER = 0x0063;

        /// <summary>
        /// 预览配置
        /// </summary>
        public const byte WHAT_PREVIEW_CONFIG = 102; // 0x0066;

        /// <summary>
        /// 全局插播列表
        /// </summary>
        public const byte WHAT_GLOBAL_SPOTS_PLAYLIST = 103; // 0x0067;

        /// <summary>
        /// 停止播放普通插播 
        /// </summary>
        public const byte WHAT_GLOBAL_SPOTS_CONTROL = 105;

        /// <summary>
        /// 网络供电
        /// </summary>
        public const byte WHAT_NETWORK_POWER = 107;

        /// <summary>
        /// 功能配置
        /// </summary>
        public const byte WHAT_FUNCTION = 0x0042;

        /// <summary>
        /// autosplice功能总开关
        /// </summary>
        public const byte WHAT_AUTOSPLICE = 73; // 0x0049;


        /// <summary>
        /// cpu占用
        /// </summary>
        public const short WHAT_PERFORMANCE_CPU_USAGE = 0x0101;

        /// <summary>
        /// cpu监测
        /// </summary>
        public const short WHAT_PERFORMANCE_CPU_TEMPERATURE = 0x0102;

        /// <summary>
        /// 内存监测
        /// </summary>
        public const short WHAT_PERFORMANCE_CPU_MEM_USAGE = 0x0103;




        /// <summary>
        /// 运行日志
        /// </summary>
        public const short WHAT_RUNNING_LOG = 0x0201;

        /// <summary>
        /// 运行LOG包ACTION
        /// </summary>
        public const short SEQUENCE_RUNNINGLOG = 0x0030;

        /// <summary>
        /// 性能监控ACTION
        /// </summary>
        public const short SEQUENCE_PERFORMANCE = 0x0030;


        /// <summary>
        /// 0x0301 is 769, past the byte range, so it must be a short. Like WHAT_RUNNING_LOG
        /// (0x0201) and the 0x01xx performance codes, it cannot be assigned to a byte field without
        /// a compile error.
        /// </summary>
        public const short WHAT_WIFI_STATE_CHANGE = 0x0301;

        /// <summary>
        /// ACTION_ codes are bytes, so they widen without a cast wherever a short or int is
        /// expected.
        /// </summary>
        public const byte ACTION_MODIFY = 0x01;

        public const byte ACTION_ADD = 0x02;

        public const byte ACTION_DELETE = 0x03;

        public const byte ACTION_SET = 0x04;

        /// <summary>
        /// ACTION_GET shares 0x05 with ACTION_PLAYNORMAL further down.
        /// </summary>
        public const byte ACTION_GET = 0x05;

        public const byte ACTION_OPEN = 0x06;

        public const byte ACTION_CLOSE = 0x07;

        public const byte ACTION_UPDATE = 0x08;

        public const byte ACTION_START = 0x09;

        public const byte ACTION_RESUME = 0x0A;

        public const byte ACTION_STOP = 0x0B;

        public const byte ACTION_PAUSE = 0x0C;

        public const byte ACTION_END = 0x0D;
        /// <summary>
        /// ACTION_END is 0x0D and ACTION_NOTIFY jumps to 0x0F, so 0x0E is not assigned in this
        /// list.
        /// </summary>
        public const byte ACTION_NOTIFY = 0x0F;
        public const byte ACTION_CONFIRM = 0x10;
        public const byte ACTION_CANCEL = 0x11;

        public const byte ACTION_RENAME = 0x12;

        /// <summary>
        /// system clock verify
        /// </summary>
        public const byte ACTION_VERIFY = 0x13;

        public const byte ACTION_SHOW = 0x14;

        /// <summary>
        /// 生成
        /// </summary>
        public const byte ACTION_CREATE = 0x15;

        /// <summary>
        /// 物理按键
        /// </summary>
        public const byte ACTION_NOT_USED = 0x00;

        /// <summary>
        /// The _EX pair starts at 0x21, above the 0x00 to 0x15 range of the plain actions, so
        /// neither shares a value with any of them.
        /// </summary>
        public const byte ACTION_SET_EX = 0x21;

        public const byte ACTION_GET_EX = 0x22;

        /// <summary>
        /// Has the same numeric value as WHAT_CHECK_PLAY.
        /// </summary>
        public const byte WHAT_PLAYNORMAL = 0x81;
        /// <summary>
        /// Equal to ACTION_GET, so a handler that switches on the action value alone handles both
        /// alike.
        /// </summary>
        public const byte ACTION_PLAYNORMAL = 0x05;//查询屏幕播放的是否是插播的id

        /// <summary>
        /// TYPE_PLAYNORMAL (0x02) and TYPE_PLAYNORMALLIST (0x03) reuse the numbers of TYPE_POLICY
        /// and TYPE_MODE.
        /// </summary>
        public const byte TYPE_PLAYNORMAL = 0x02;

        public const byte TYPE_PLAYNORMALLIST = 0x03;
        /// <summary>
        /// TYPE_STATE, TYPE_MANUAL, TYPE_ENABLED, TYPE_CONFIGURATION, TYPE_SERVICE_STATE,
        /// TYPE_PICKER, TYPE_MD5 and TYPEONE are all 0x01. C# rejects two case labels with the same
        /// constant value in one switch, so only one of them can be a label in any single switch.
        /// </summary>
        public const byte TYPE_STATE = 0x01;

        public const byte TYPE_MANUAL = 0x01;

        public const byte TYPE_POLICY = 0x02;

        public const byte TYPE_MODE = 0x03;

        /// <summary>
        /// TYPE_RUNNING_LOG is 0x02, unrelated by value to WHAT_RUNNING_LOG (0x0201) or
        /// SEQUENCE_RUNNINGLOG (0x0030).
        /// </summary>
        public const byte TYPE_RUNNING_LOG = 0x02;

        /// <summary>
        /// TYPE_ENABLED through TYPE_ADD run from 0x01 to 0x07 with no gaps.
        /// </summary>
        public const byte TYPE_ENABLED = 0x01;

        public const byte TYPE_FORGET = 0x02;

        public const byte TYPE_CONNECT = 0x03;

        /// <summary>
        /// TYPE_DISCONNECT shares 0x04 with TYPE_WIFI_IP_CONFIG, declared just after TYPE_ADD.
        /// </summary>
        public const byte TYPE_DISCONNECT = 0x04;

        public const byte TYPE_SCANRESULT = 0x05;

        public const byte TYPE_CHANNEL = 0x06;

        public const byte TYPE_ADD = 0x07;

        /// <summary>
        /// wifi ip 配置
        /// </summary>
        public const byte TYPE_WIFI_IP_CONFIG = 0x04;

        /// <summary>
        /// TYPE_CONFIGURATION through TYPE_MODULE_STATUS number 0x01 to 0x08 in declaration order.
        /// </summary>
        public const byte TYPE_CONFIGURATION = 0x01;//编辑配置

        public const byte TYPE_EXISTED = 0x02;//查询是否存在

        public const byte TYPE_APN = 0x03;//查询当前apn

        public const byte TYPE_AIRPLANE_MODE = 0x04;//开启或关闭飞行模式

        public const byte TYPE_4G_STATUS = 0x05;//获取4g日志状态

        public const byte TYPE_4G_LOG_PATH = 0x06;//设置4g日志路径

        public const byte TYPE_POWER_REBOOT = 0x07;//强制关机复位

        public const byte TYPE_MODULE_STATUS = 0x08;//查询模块状态 0--正常 1--移除 2--失效

        /// <summary>
        /// The service sub-types state, start and stop take 0x01, 0x02 and 0x03.
        /// </summary>
        public const byte TYPE_SERVICE_STATE = 0x01;

        public const byte TYPE_START_SERVICE = 0x02;

        public const byte TYPE_STOP_SERVICE = 0x03;

        public const byte TYPE_PICKER = 0x01;

        public const byte TYPE_MD5 = 0x01;

        /// <summary>
        /// TYPEONE, TYPETWO and TYPETHREE are plain 1 to 3, and TYPE_STATUS continues the run at
        /// 0x04.
        /// </summary>
        public const byte TYPEONE = 0x01;

        public const byte TYPETWO = 0x02;

        public const byte TYPETHREE = 0x03;

        public const byte TYPE_STATUS = 0x04;
        /// <summary>
        /// 屏体信息（DisplayInfo）
        /// </summary>
        public const byte WHAT_DIsplayInfo = 0x6F;

        /// <summary>
        /// TYPECalrano shares 0x03 with TYPETHREE and TYPE_MODE, among others. TYPE_CARE shares
        /// 0x05 with TYPE_SCANRESULT and TYPE_CLEAR_ALL_MEDIAS.
        /// </summary>
        public const byte TYPECalrano = 0x03;
        public const byte TYPE_CARE = 0x05;

        /// <summary>
        /// TYPE_REBOOT through TYPE_SUPPORTED_RESOLUTION use 0x1 to 0x8, with 0x7 taken twice.
        /// </summary>
        public const byte TYPE_REBOOT = 0x1;

        public const byte TYPE_RESET = 0x2;

        public const byte TYPE_REBOOT_WIPE_USERDATA = 0x3;

        public const byte TYPE_HDMI_OUTPUT = 0x4;

        public const byte TYPE_CLEAR_ALL_MEDIAS = 0x5;
        /// <summary>
        /// 0x11 is seventeen, not eleven. It sits just above TYPE_CUSTOM_RESOLUTION (0x10,
        /// sixteen).
        /// </summary>
        public const byte TYPE_CLEAR_SOME_MEDIAS = 0x11;

        public const byte TYPE_OTG_USB_MODE = 0x6;

        public const byte TYPE_CURRENT_RESOLUTION = 0x7;

        /// <summary>
        /// Equal to TYPE_CURRENT_RESOLUTION, so the two cannot be told apart by value.
        /// </summary>
        public const byte TYPE_CURRENT_SOUTHMODE = 0x7;

        public const byte TYPE_SUPPORTED_RESOLUTION = 0x8;

        public const byte TYPE_CUSTOM_RESOLUTION = 0x10;

        /// <summary>
        /// TYPE_RECCUSTOM_RESOLUTION is 0x4, the same as TYPE_HDMI_OUTPUT. TYPE_RECRESOLUTION
        /// further down is 0x06.
        /// </summary>
        public const byte TYPE_RECCUSTOM_RESOLUTION = 0x4;

        /// <summary>
        /// power on off
        /// </summary>
        public const byte TYPE_POWER_ON_OFF = 0x17;

        /// <summary>
        /// 电源重置
        /// </summary>
        public const byte TYPE_RESET_LOAD = 0x18;

        /// <summary>
        /// The REPORT_TYPE_ codes 0x01 to 0x03 overlap the TYPE_ codes only by number.
        /// </summary>
        public const byte REPORT_TYPE_CONNECTED = 0x01;

        public const byte REPORT_TYPE_FAILED = 0x02;

        public const byte REPORT_TYPE_SCAN_RESULT = 0x03;

        /// <summary>
        /// The package-info sub-types take 0x01 (installed), 0x06 (running), 0x07 (third), 0x08
        /// (network permission) and 0x09 (run). TYPE_FIREWARE (0x02) and TYPE_FIREMENORY (0x03)
        /// fill part of the gap.
        /// </summary>
        public const byte TYPE_INSTALLED_PACKAGEINFOS = 0x01;

        public const byte TYPE_RUNNING_PACKAGEINFOS = 0x06;
        /// <summary>
        /// packageInfo
        /// </summary>
        public const byte TYPE_THIRD_PACKAGEINFOS = 0x07;

        public const byte TYPE_PACKAGE_NETWORK_PERMISSION = 0x08;

        public const byte TYPE_FIREWARE = 0x02;

        public const byte TYPE_RUN_PACKAGE = 0x09;

        public const byte TYPE_FIREMENORY = 0x03;


        /// <summary>
        /// 视频输出开关
        /// </summary>
        public const byte TYPE_VIDEO_CONTROL = 0x01;

        public const byte TYPE_EDID = 0x02;

        public const byte TYPE_RECRESOLUTION = 0x06;

        /// <summary>
        /// From here several TYPE_ codes are int. An int constant from 0 to 255 still converts to
        /// byte without a cast because it is a constant expression; a non-constant int would need
        /// an explicit cast.
        /// </summary>
        public const int TYPE_SCREEN_ATTR = 1;


        public const int TYPE_SCREEN_PROPERTY = 2;

        /// <summary>
        /// 机箱机型
        /// </summary>
        public const int TYPE_SCREEN_SUPPORTED_BOX_MODELS = 3;

        /// <summary>
        /// 卡片加载地文件
        /// </summary>
        public const int TYPE_TYPE_RECV_CRAD_FILE = 4;

        /// <summary>
        /// 0x0B is eleven.
        /// </summary>
        public const byte TYPE_SYNC_PLAY = 0x0B;

        public const byte TYPE_CHECK_PLAY = 0x01;

        /// <summary>
        /// The PlaySolution_ values 1 to 3 are ints, unlike the byte TYPEONE to TYPETHREE that have
        /// the same numbers.
        /// </summary>
        public const int PlaySolution_TYPEONE = 1;

        public const int PlaySolution_TYPETWO = 2;
        public const int PlaySolution_TYPETHREE = 3;

        /// <summary>
        /// The monitoring sub-types are numbered 1 to 4. The first three follow the order of the
        /// WHAT_PERFORMANCE_ codes 0x0101 to 0x0103: usage, temperature, memory.
        /// </summary>
        public const int TYPE_CPU_USAGE = 1;

        public const int TYPE_CPU_TEMP = 2;

        public const int TYPE_AVAILABLE_MEMORY = 3;
        public const int TYPE_MONITOR_DISKSIZE = 4;

        /// <summary>
        /// TYPE_GET_PATH, TYPE_TIME_INFO and TYPE_IsLoraExist start their sets at 0 rather than 1.
        /// </summary>
        public const int TYPE_GET_PATH = 0;

        /// <summary>
        /// 获取字体名称
        /// </summary>
        public const int TYPE_GET_FONT = 1;

        /// <summary>
        /// 更新字体名称
        /// </summary>
        public const int TYPE_UPDATE_FONT = 2;


        /// <summary>
        /// Install (3), uninstall (4) and force stop (5) continue the numbering after the font
        /// codes 1 and 2.
        /// </summary>
        public const int TYPE_INSTALL_PACKAGE = 3;

        public const int TYPE_UNINSTALL_PACKAGE = 4;


        public const int TYPE_FORCE_STOP_PACKAGE = 5;

        public const int TYPE_TIME_INFO = 0;

        public const int TYPE_DAYLIGHT = 1;

        public const int TYPE_IsLoraExist = 0;

        public const int TYPE_FUNCTIONLISTCONFIG = 1;

        /// <summary>
        /// 监控单个卡片信息
        /// </summary>
        public const int TYPE_MONITOR_ONE_CARD_INFO = 8;

        /// <summary>
        /// 卡片数量信息
        /// </summary>
        public const int TYPE_MONITOR_CARD_COUNT_INFO = 7;

        /// <summary>
        /// A byte 3 declared among int codes. It widens to int wherever it is compared with them.
        /// </summary>
        public const byte TYPE_485Occupied = 3;

        /// <summary>
        /// 0x18 as an int matches WHAT_SCREEN_BRIGHTNESS, and ACTION_GETAUTHORIZATION below repeats
        /// 0x18 as an action code.
        /// </summary>
        public const int WHAT_GETAUTHORIZATION = 0x18;
        public const int TYPE_GETAUTHORIZATION = 0x01;

        public const int ACTION_GETAUTHORIZATION = 0x18;

        /// <summary>
        /// 获取设备std唯一编码和device sn号
        /// </summary>
        public const int WHAT_GETHARDWARE = 0X19;
        /// <summary>
        /// 0x17 matches WHAT_SCREEN_SHOT, and WHAT_GETHARDWARE above (0x19) matches
        /// WHAT_COLOR_TEMPERATURE. TYPE_SRDB is 0x16, twenty-two.
        /// </summary>
        public const int WHAT_GETLSSUEDAUTHORIZED = 0X17;
        public const int TYPE_SRDB = 0X16;

    }

}
