/*
 * Builds flat property objects for tracking events, one static factory per user action, covering
 * terminal control, connection and login, publishing, super programs, program management,
 * settings, home and device tabs, screen groups, search and media types. Each factory fills a new
 * properties object from its arguments. Enum operation types and page names become strings through
 * OperationTypeConverter, and success flags become strings through ToResultString. For some
 * actions the action's parameter is packed into a small Newtonsoft JSON string in Value. No state
 * is kept between calls, so the methods can be called in any order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// Stateless static factory: every method allocates and returns a new object, so callers may mutate
/// a result without affecting any other call. Only BuildTerminalControlProperties and
/// BuildExpressStartProperties replace a null input with an empty string; every other builder
/// copies null string arguments straight into the result.
/// </summary>
public static class TrackingPointBuilder
{
    /// <summary>
    /// 构建重启埋点属性
    /// </summary>
    public static TerminalControlProperties BuildRebootProperties(ControlPageName pageName, string terminalType, string sn,
        bool success, string reason = "", string modelId = "")
    {
        // A reboot carries no parameter, so Value is set explicitly to an empty string instead of
        // a JSON payload; the play-from-start, clear-storage and change-password builders follow
        // the same pattern.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.Reboot),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }

    /// <summary>
    /// 构建色温埋点属性
    /// </summary>
    public static TerminalControlProperties BuildColorTemperatureProperties(ControlPageName pageName, string terminalType, string sn,
        int colorTemperature, bool success, string reason = "", string modelId = "")
    {
        // Newtonsoft uses the anonymous type's property name as the JSON key and writes the int
        // unquoted, so colorTemperature 6500 becomes {"色温":6500}.
        var valueJson = JsonConvert.SerializeObject(new { 色温 = colorTemperature });
        // Apart from OperationTypeVar and Value, this object is filled the same way as every other
        // terminal-control builder; reason and modelId are copied as given, null included.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.ColorTemperature),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建亮度埋点属性
    /// </summary>
    public static TerminalControlProperties BuildBrightnessProperties(ControlPageName pageName, string terminalType, string sn,
        int brightness, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the colour-temperature payload: brightness 80 serializes to {"亮度":80}, a
        // single key holding an unquoted number.
        var valueJson = JsonConvert.SerializeObject(new { 亮度 = brightness });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.Brightness),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建音量埋点属性
    /// </summary>
    public static TerminalControlProperties BuildVolumeProperties(ControlPageName pageName, string terminalType, string sn,
        int volume, bool success, string reason = "", string modelId = "")
    {
        // volume 30 serializes to {"音量":30}; the int is written as a JSON number, not a string, so
        // consumers reading Value must expect a number.
        var valueJson = JsonConvert.SerializeObject(new { 音量 = volume });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.Volume),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建屏幕状态埋点属性
    /// </summary>
    public static TerminalControlProperties BuildScreenStatusProperties(ControlPageName pageName, string terminalType, string sn,
        ScreenStatus screenStatus, bool success, string reason = "", string modelId = "")
    {
        // Unlike the numeric payloads, the enum is first turned into a string by the converter, so
        // the JSON value is a quoted string rather than the enum's numeric value or member name;
        // changing the converter's text for ScreenStatus changes what is recorded here.
        var valueJson = JsonConvert.SerializeObject(new { 屏幕状态 = OperationTypeConverter.ToChineseString(screenStatus) });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.ScreenStatus),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建播放状态埋点属性
    /// </summary>
    public static TerminalControlProperties BuildPlayStatusProperties(ControlPageName pageName, string terminalType, string sn,
        PlayStatus playStatus, bool success, string reason = "", string modelId = "")
    {
        // Same string-conversion step as the screen-status builder, applied to PlayStatus, so the
        // key 播放状态 holds the converter's text for the enum value.
        var valueJson = JsonConvert.SerializeObject(new { 播放状态 = OperationTypeConverter.ToChineseString(playStatus) });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.PlayStatus),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建从头播放埋点属性
    /// </summary>
    public static TerminalControlProperties BuildPlayFromStartProperties(ControlPageName pageName, string terminalType, string sn,
        bool success, string reason = "", string modelId = "")
    {
        // No payload for this operation, so Value is an empty string.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.PlayFromStart),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }

    /// <summary>
    /// 构建清除存储埋点属性
    /// </summary>
    public static TerminalControlProperties BuildClearStorageProperties(ControlPageName pageName, string terminalType, string sn,
        bool success, string reason = "", string modelId = "")
    {
        // No payload for this operation, so Value is an empty string; the result differs from the
        // reboot event only in OperationTypeVar.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.ClearStorage),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }

    /// <summary>
    /// 构建修改密码埋点属性
    /// </summary>
    public static TerminalControlProperties BuildChangePasswordProperties(ControlPageName pageName, string terminalType, string sn,
        bool success, string reason = "", string modelId = "")
    {
        // The method takes no password argument, so nothing about the password reaches the event;
        // Value is an empty string and only the outcome, reason and device identity are recorded.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.ChangePassword),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }

    /// <summary>
    /// 构建重命名设备埋点属性
    /// </summary>
    public static TerminalControlProperties BuildRenameDeviceProperties(ControlPageName pageName, string terminalType, string sn,
        string newDeviceName, bool success, string reason = "", string modelId = "")
    {
        // The new name is written as a JSON string under 设备名称; with Newtonsoft's default null
        // handling a null name still produces the key with a JSON null value rather than dropping
        // it.
        var valueJson = JsonConvert.SerializeObject(new { 设备名称 = newDeviceName });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.RenameDevice),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建输入源切换埋点属性
    /// </summary>
    public static TerminalControlProperties BuildInputSourceProperties(ControlPageName pageName, string terminalType, string sn,
        string inputSourceMode, string inputSourceValue, bool success, string reason = "", string modelId = "")
    {
        // A nested dictionary is used here instead of an anonymous type because the inner key
        // comes from inputSourceMode at run time. For mode "m1" and value "v1" the result is
        // {"输入源切换":{"m1":"v1"}}. A null inputSourceMode cannot be used as a Dictionary key, so the
        // add throws ArgumentNullException before anything is serialized.
        var valueJson = JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            {
                "输入源切换", new Dictionary<string, string>
                {
                    { inputSourceMode, inputSourceValue }
                }
            }
        });
        // Carries the nested JSON built above; the outer key is fixed and the inner key is the
        // caller's mode.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.InputSource),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建输入源输入播放设置埋点属性
    /// </summary>
    public static TerminalControlProperties BuildInputPlaySettingsProperties(ControlPageName pageName,
        string terminalType, string sn, bool singlePlayEnabled, string playDuration, string fillStyle,
        bool multiScreenEnabled, string spliceDirection, string spliceMode, string spliceCount,
        bool success, string reason = "", string modelId = "")
    {
        // The payload is two nested anonymous objects whose keys are the literal names Item1 to
        // Item4, which become the JSON keys. The booleans become the strings "开" when true and "关"
        // when false. For example, singlePlayEnabled true, playDuration "10", fillStyle "f",
        // multiScreen false, direction "d", mode "m", count "2" gives
        // {"Item1":{"Item1":"开","Item2":"10","Item3":"f"},"Item2":{"Item1":"关","Item2":"d","Item3":"m","Item4":"2"}}.
        var valueJson = JsonConvert.SerializeObject(new
        {
            Item1 = new { Item1 = singlePlayEnabled ? "开" : "关", Item2 = playDuration, Item3 = fillStyle },
            Item2 = new
            {
                Item1 = multiScreenEnabled ? "开" : "关",
                Item2 = spliceDirection,
                Item3 = spliceMode,
                Item4 = spliceCount
            }
        });

        // Consumers locate single-play and multi-screen settings by those positional Item keys, so
        // reordering fields in the anonymous types above changes which setting each key names.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.InputPlaySettings),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建电源控制埋点属性
    /// </summary>
    public static TerminalControlProperties BuildPowerControlProperties(ControlPageName pageName, string terminalType, string sn,
        string powerControlValue, bool success, string reason = "", string modelId = "")
    {
        // Unlike the other parameterised terminal-control builders, the power-control value is
        // stored in Value as given, with no JSON wrapping, so a caller passing JSON or plain text
        // controls the exact format.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.PowerControl),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = powerControlValue
        };
    }

    /// <summary>
    /// 构建绑定云平台埋点属性
    /// </summary>
    public static TerminalControlProperties BuildBindCloudPlatformProperties(ControlPageName pageName, string terminalType, string sn,
        string node, string username, bool success, string reason = "", string modelId = "")
    {
        // Both fields are serialized as JSON strings under the keys 节点 and 用户名; for example node
        // "n1" and username "u1" give {"节点":"n1","用户名":"u1"}.
        var valueJson = JsonConvert.SerializeObject(new
        {
            节点 = node,
            用户名 = username
        });
        // This is the only terminal-control builder that also fills NodeVar and UsernameVar, so
        // node and username appear twice: as separate properties and inside the Value JSON.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.BindCloudPlatform),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            NodeVar = node,
            UsernameVar = username,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建屏幕分辨率埋点属性
    /// </summary>
    public static TerminalControlProperties BuildScreenResolutionProperties(ControlPageName pageName, string terminalType, string sn,
        int width, int height, bool success, string reason = "", string modelId = "")
    {
        // Width and height are nested one level under 分辨率, so 1920 by 1080 gives
        // {"分辨率":{"宽":1920,"高":1080}}; both are written as numbers with no range check.
        var valueJson = JsonConvert.SerializeObject(new { 分辨率 = new { 宽 = width, 高 = height } });
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(TerminalControlOperationType.ScreenResolution),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = valueJson
        };
    }

    /// <summary>
    /// 通用构建方法，可自定义 Value 字段（JSON 字符串或纯字符串）
    /// </summary>
    public static TerminalControlProperties BuildTerminalControlProperties(TerminalControlOperationType operationType,
        ControlPageName pageName, string terminalType, string sn,
        bool success, string value = "", string reason = "", string modelId = "")
    {
        // General form for any terminal-control operation type. It differs from the specific
        // builders in that null reason, modelId or value are each replaced with string.Empty.
        // Value is stored verbatim and never serialized here, so a caller wanting JSON must
        // serialize it first.
        return new TerminalControlProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            TerminalType = terminalType,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason ?? string.Empty,
            ModelId = modelId ?? string.Empty,
            Value = value ?? string.Empty
        };
    }
    
    
    /// <summary>
    /// 构建连接终端埋点属性
    /// </summary>
    public static ConnectTerminalProperties BuildConnectTerminalProperties(
        string terminalConnectType,
        string terminalName,
        string terminalType,
        string terminalIp,
        string sn,
        bool success,
        string reason = "",
        string modelId = "",
        string modelVar = "",
        string terminalHeightVar = "",
        string terminalWidthVar = "",
        string osVersionVar = "",
        string appVersionVar = "",
        string terminalFpgaVersionVar = "",
        string recieveCardMcuVersionVar = "",
        string recieveCardFpgaVersionVar = "",
        string heightVar = "",
        string widthVar = "")
    {
        // Every argument is copied into its matching property unchanged; the dimension and version
        // fields are strings with empty defaults, so an omitted height or width is recorded as ""
        // rather than 0. Only OperationTypeVar and ResultVar go through the converter.
        return new ConnectTerminalProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ConnectTerminalOperationType.ConnectTerminal),
            TerminalConnectType = terminalConnectType,
            TerminalNameVar = terminalName,
            TerminalType = terminalType,
            TerminalIpVar = terminalIp,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            ModelVar = modelVar,
            TerminalHeightVar = terminalHeightVar, 
            TerminalWidthVar = terminalWidthVar,
            OsVersionVar = osVersionVar,
            AppVersionVar = appVersionVar,
            TerminalFpgaVersionVar = terminalFpgaVersionVar,
            RecieveCardMcuVersionVar = recieveCardMcuVersionVar,
            RecieveCardFpgaVersionVar = recieveCardFpgaVersionVar,
            HeightVar = heightVar,
            WidthVar = widthVar
        };
    }

    /// <summary>
    /// 构建登录终端埋点属性
    /// </summary>
    public static ConnectTerminalProperties BuildLoginTerminalProperties(
        string terminalConnectType,
        string terminalName,
        string terminalType,
        string terminalIp,
        string sn,
        bool success,
        string reason = "",
        string modelId = "",
        string modelVar = "",
        string terminalHeightVar = "",
        string terminalWidthVar = "",
        string osVersionVar = "",
        string appVersionVar = "",
        string terminalFpgaVersionVar = "",
        string recieveCardMcuVersionVar = "",
        string recieveCardFpgaVersionVar = "",
        string heightVar = "",
        string widthVar = "")
    {
        // Identical field mapping to the connect builder; the only difference is the LoginTerminal
        // operation type, so any new field added to one should be added to the other to keep both
        // events alike.
        return new ConnectTerminalProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ConnectTerminalOperationType.LoginTerminal),
            TerminalConnectType = terminalConnectType,
            TerminalNameVar = terminalName,
            TerminalType = terminalType,
            TerminalIpVar = terminalIp,
            SnVar = sn,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            ModelVar = modelVar,
            TerminalHeightVar = terminalHeightVar, 
            TerminalWidthVar = terminalWidthVar,
            OsVersionVar = osVersionVar,
            AppVersionVar = appVersionVar,
            TerminalFpgaVersionVar = terminalFpgaVersionVar,
            RecieveCardMcuVersionVar = recieveCardMcuVersionVar,
            RecieveCardFpgaVersionVar = recieveCardFpgaVersionVar,
            HeightVar = heightVar,
            WidthVar = widthVar
        };
    }
    
    /// <summary>
    /// 构建节目管理发布埋点属性
    /// </summary>
    public static PublishProperties BuildPublishProgramProperties(
        PublishOperationType operationType,
        string terminalType,
        string sn,
        string programName,
        string programId,
        string programType,
        bool success,
        string reason = "",
        string programMd5 = "",
        string modelId = "")
    {
        // The operation type is supplied by the caller rather than fixed, so this single builder
        // serves every PublishOperationType. There is no PageName here, and programMd5 defaults to
        // an empty string when the caller has no hash.
        return new PublishProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ProgramId = programId,
            ProgramType = programType,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ProgramMd5 = programMd5,
            ModelId = modelId
        };
    }
    
    /// <summary>
    /// 构建超级节目导入埋点属性
    /// </summary>
    public static SuperProgramProperties BuildImportSuperProgramProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string value = "", string modelId = "")
    {
        // Value is copied as given and not serialized. Note the parameter order here is reason,
        // value, modelId, whereas BuildSuperProgramProperties takes reason, modelId, value, so
        // positional calls must not be swapped between the two.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SuperProgramOperationType.ImportSuperProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            Value = value,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建新建计划埋点属性
    /// </summary>
    public static SuperProgramProperties BuildNewScheduleProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Value is not assigned by this builder, so it keeps whatever default
        // SuperProgramProperties gives it; the same holds for the generate, delete and publish
        // schedule builders below.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SuperProgramOperationType.NewSchedule),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建生成计划埋点属性
    /// </summary>
    public static SuperProgramProperties BuildGenerateScheduleProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same fields as the new-schedule event; only the operation type differs.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SuperProgramOperationType.GenerateSchedule),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建删除计划埋点属性
    /// </summary>
    public static SuperProgramProperties BuildDeleteScheduleProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same fields as the new-schedule event; only the operation type differs.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SuperProgramOperationType.DeleteSchedule),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建发布计划埋点属性
    /// </summary>
    public static SuperProgramProperties BuildPublishScheduleProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same fields as the new-schedule event; only the operation type differs.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SuperProgramOperationType.PublishSchedule),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建计划管理批量发布埋点属性
    /// </summary>
    public static SuperProgramProperties BuildBatchPublishScheduleProperties(string terminalType,
        string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Delegates to the general builder instead of building the object directly, so Value is
        // taken from that builder's empty-string default. In this it differs from the four
        // schedule builders above, which leave Value unassigned.
        return BuildSuperProgramProperties(SuperProgramOperationType.BatchPublishSchedule, terminalType, sn,
            programName, success, reason, modelId);
    }

    /// <summary>
    /// 通用构建超级节目埋点属性（支持自定义操作类型和Value）
    /// </summary>
    public static SuperProgramProperties BuildSuperProgramProperties(SuperProgramOperationType operationType,
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "", string value = "")
    {
        // General form used for batch publish and for any other SuperProgramOperationType; every
        // string is copied as given, null included, and Value defaults to an empty string.
        return new SuperProgramProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = value
        };
    }
    
    /// <summary>
    /// 构建新建节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildNewProgramProperties(
        string terminalType, string sn, string programName, int solutionHeightVar, int solutionWidthVar, string solutionSizeType, bool success, string reason = "", string modelId = "")
    {
        // Records the solution height, width and size type as given, with no validation of the
        // ints, and sets Value to an empty string.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.NewProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            SolutionHeightVar = solutionHeightVar,
            SolutionWidthVar = solutionWidthVar,
            SolutionSizeType = solutionSizeType,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }
    
    /// <summary>
    /// 构建U盘播放埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildUsbPlayProperties(
        string terminalType, string sn, string programName, string playMode, bool success, string reason = "", string modelId = "")
    {
        // The play mode is carried in Value as a plain string; no solution dimensions are set for
        // a USB play event, so they keep the type's defaults.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.UsbPlay),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = playMode
        };
    }
    
    /// <summary>
    /// 构建设备导入节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildDeviceImportProgramProperties(
        string terminalType, string sn, string programName, int solutionHeightVar, int solutionWidthVar, string solutionSizeType, bool success, string reason = "", string modelId = "")
    {
        // Same field set as the new-program builder, with only the operation type changed, so both
        // events carry the solution dimensions and an empty Value.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.DeviceImportProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            SolutionHeightVar = solutionHeightVar,
            SolutionWidthVar = solutionWidthVar,
            SolutionSizeType = solutionSizeType,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = ""
        };
    }
    /// <summary>
    /// 构建导入节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildImportProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Value and the solution fields are not assigned, so they keep the type's defaults; the
        // copy, generate, delete, edit, preview, export and read builders below share this shape.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.ImportProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建复制节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildCopyProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the CopyProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.CopyProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建生成节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildGenerateProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the GenerateProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.GenerateProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建删除节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildDeleteProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the DeleteProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.DeleteProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建编辑节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildEditProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the EditProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.EditProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建预览节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildPreviewProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the PreviewProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.PreviewProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建导出节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildExportProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the ExportProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.ExportProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 构建读取节目埋点属性
    /// </summary>
    public static ProgramManagementProperties BuildReadProgramProperties(
        string terminalType, string sn, string programName, bool success, string reason = "", string modelId = "")
    {
        // Same shape as the import-program event, with the ReadProgram operation type.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ProgramManagementOperationType.ReadProgram),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId
        };
    }

    /// <summary>
    /// 通用构建节目管理埋点属性（支持自定义操作类型和Value）
    /// </summary>
    public static ProgramManagementProperties BuildProgramManagementProperties(
        ProgramManagementOperationType operationType, string terminalType, string sn, string programName, bool success, 
        string reason = "", string modelId = "", string value = "", int solutionHeightVar = 0, int solutionWidthVar = 0, string solutionSizeType = "自定义")
    {
        // General form for any ProgramManagementOperationType. Unlike the specific builders, it
        // always assigns the solution fields. When the caller omits them, height and width are 0
        // and the size type is the literal "自定义", so an event without real dimensions still
        // reports 0 by 0.
        return new ProgramManagementProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            TerminalType = terminalType,
            SnVar = sn,
            ProgramName = programName,
            ResultVar = OperationTypeConverter.ToResultString(success),
            ReasonVar = reason,
            ModelId = modelId,
            Value = value,
            SolutionHeightVar = solutionHeightVar,
            SolutionWidthVar = solutionWidthVar,
            SolutionSizeType = solutionSizeType
        };
    }

    /// <summary>
    /// 构建软件设置-工作模式切换埋点属性
    /// </summary>
    public static SettingsProperties BuildWorkModeSwitchProperties(string workMode)
    {
        // Settings events carry only an operation type and, for the switch operations, the chosen
        // option copied into Value as a plain string.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.WorkModeSwitch),
            Value = workMode
        };
    }

    /// <summary>
    /// 构建软件设置-外观切换埋点属性
    /// </summary>
    public static SettingsProperties BuildAppearanceSwitchProperties(string appearance)
    {
        // The selected appearance is stored as a plain string in Value.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.AppearanceSwitch),
            Value = appearance
        };
    }

    /// <summary>
    /// 构建软件设置-语言切换埋点属性
    /// </summary>
    public static SettingsProperties BuildLanguageSwitchProperties(string language)
    {
        // The selected language is stored as a plain string in Value.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.LanguageSwitch),
            Value = language
        };
    }

    /// <summary>
    /// 构建软件设置-固件升级埋点属性
    /// </summary>
    public static SettingsProperties BuildFirmwareUpdateProperties()
    {
        // Parameterless settings events set only OperationTypeVar; Value is left unassigned, as it
        // is for the remaining settings builders below.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.FirmwareUpdate)
        };
    }

    /// <summary>
    /// 构建软件设置-高级登录埋点属性
    /// </summary>
    public static SettingsProperties BuildAdvancedLoginProperties()
    {
        // Records only the advanced-login operation type.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.AdvancedLogin)
        };
    }

    /// <summary>
    /// 构建软件设置-检查更新埋点属性
    /// </summary>
    public static SettingsProperties BuildCheckUpdateProperties()
    {
        // Records only the check-update operation type.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.CheckUpdate)
        };
    }

    /// <summary>
    /// 构建软件设置-用户手册埋点属性
    /// </summary>
    public static SettingsProperties BuildUserManualProperties()
    {
        // Records only the user-manual operation type.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.UserManual)
        };
    }

    /// <summary>
    /// 构建软件设置-关于埋点属性
    /// </summary>
    public static SettingsProperties BuildAboutUsProperties()
    {
        // Records only the about operation type.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.AboutUs)
        };
    }

    /// <summary>
    /// 构建软件设置-下载分辨率设计器埋点属性
    /// </summary>
    public static SettingsProperties BuildDownloadAppProperties()
    {
        // Records only the download-app operation type.
        return new SettingsProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(SettingsOperationType.DownloadApp)
        };
    }

    /// <summary>
    /// 构建极速启动埋点属性
    /// </summary>
    public static ExpressStartProperties BuildExpressStartProperties(string expressUserKey = "", string terminalStatusList = "", string terminalHeightList = "", string terminalWidthList = "", string expressPreferenceSet = "", object valueObj = null)
    {
        // Any object passed as valueObj is serialized with Newtonsoft's defaults; a null valueObj
        // gives an empty string rather than the JSON text "null", so a missing payload is recorded
        // as "".
        var valueJson = valueObj != null ? JsonConvert.SerializeObject(valueObj) : string.Empty;
        // The operation type is fixed to Start; the list and preference arguments are strings
        // copied as given, so callers must format any list before passing it in.
        return new ExpressStartProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(StartOperationType.Start),
            ExpressUserKey = expressUserKey,
            TerminalStatusListVar = terminalStatusList,
            TerminalHeightListVar = terminalHeightList,
            TerminalWidthListVar = terminalWidthList,
            ExpressPreferenceSet = expressPreferenceSet,
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建首页标签页点击埋点属性
    /// </summary>
    public static HomeTabClickProperties BuildHomeTabClickProperties(int allCount, int onlineCount, int offlineCount)
    {
        // The counts are serialized under the keys all, contentTrue and contentFalse; for example
        // 10, 7, 3 gives {"all":10,"contentTrue":7,"contentFalse":3}. The code does not check that
        // the online and offline counts add up to the total.
        var valueObj = new { all = allCount, contentTrue = onlineCount, contentFalse = offlineCount };
        var valueJson = JsonConvert.SerializeObject(valueObj);
        return new HomeTabClickProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(HomeTabClickOperationType.All),
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建通用首页标签页点击埋点属性，支持指定操作类型
    /// </summary>
    public static HomeTabClickProperties BuildHomeTabClickProperties(HomeTabClickOperationType operationType, int allCount, int onlineCount, int offlineCount)
    {
        // Builds the same payload as the fixed overload above but takes the operation type from
        // the caller; the parameterless-type overload is equivalent to calling this with
        // HomeTabClickOperationType.All.
        var valueObj = new { all = allCount, contentTrue = onlineCount, contentFalse = offlineCount };
        var valueJson = JsonConvert.SerializeObject(valueObj);
        return new HomeTabClickProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            Value = valueJson
        };
    }

    /// <summary>
    /// 构建设备页标签点击埋点属性
    /// </summary>
    public static DeviceTabClickProperties BuildDeviceTabClickProperties(DeviceTabClickOperationType operationType, DevicePageName pageName, string sn = "")
    {
        // Both the operation type and the page name go through the converter; sn defaults to an
        // empty string for clicks that are not tied to one device.
        return new DeviceTabClickProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            PageName = OperationTypeConverter.ToChineseString(pageName),
            SnVar = sn
        };
    }

    /// <summary>
    /// 构建连接列表埋点属性
    /// </summary>
    public static ConnectListProperties BuildConnectListProperties(string onlineDeviceListJson, string offlineDeviceListJson)
    {
        // Both arguments are taken as already serialized JSON and are not parsed or checked here:
        // the online list is stored in SnVar and the offline list in Value.
        return new ConnectListProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(ConnectListOperationType.DeviceStatusReport),
            SnVar = onlineDeviceListJson,
            Value = offlineDeviceListJson
        };
    }

    /// <summary>
    /// 构建屏幕组埋点属性
    /// </summary>
    public static ScreenGroupProperties BuildScreenGroupProperties(ScreenGroupOperationType operationType, string value = "", string snList = "")
    {
        // value and snList are copied as given with empty defaults; the SN list goes into SnVar as
        // one string, so any joining or serialization is left to the caller.
        return new ScreenGroupProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            Value = value,
            SnVar = snList
        };
    }
    
    /// <summary>
    /// Search events record whether anything was found, together with the matching SN list as a
    /// single string.
    /// </summary>
    public static SearchProperties BuildSearchProperties(SearchOperationType operationType, bool found, string snList = "")
    {
        // The result text comes from ToSearchResultString rather than ToResultString, so the
        // wording recorded for found or not found is chosen separately from the success or failure
        // wording used elsewhere.
        return new SearchProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            ResultVar = OperationTypeConverter.ToSearchResultString(found),
            SnVar = snList
        };
    }
    
    /// <summary>
    /// 构建发布媒体类型分析埋点属性（无需OperationType，上报时构建）
    /// </summary>
    public static PublishMediaTypeProperties BuildPublishMediaTypeProperties(
        string programName,
        string pageName,
        string value = "",
        string widgetVar = "",
        string mediaVar = "",
        string textVar = "",
        string plugVar = "",
        string tableVar = "",
        string docVar = "")
    {
        // Every field is a direct copy of its argument and OperationTypeVar is not assigned.
        // pageName here is a plain string, not a ControlPageName passed through the converter.
        return new PublishMediaTypeProperties
        {
            ProgramName = programName,
            PageName = pageName,
            Value = value,
            WidgetVar = widgetVar,
            MediaVar = mediaVar,
            TextVar = textVar,
            PlugVar = plugVar,
            TableVar = tableVar,
            DocVar = docVar
        };
    }

    /// <summary>
    /// Builds media-type manager events: only the operation type goes through the converter, while
    /// pageName and value are raw strings that default to empty.
    /// </summary>
    public static MediaTypeManagerProperties BuildMediaTypeManagerProperties(
        MediaTypeManagerOperationType operationType,
        string programName,
        string pageName = "",
        string value = "")
    {
        // programName, pageName and value are copied unchanged into the result.
        return new MediaTypeManagerProperties
        {
            OperationTypeVar = OperationTypeConverter.ToChineseString(operationType),
            ProgramName = programName,
            PageName = pageName,
            Value = value
        };
    }
}
