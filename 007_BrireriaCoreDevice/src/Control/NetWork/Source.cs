/*
 * Identifies a request's sender by platform type and platform, serialized as "type" and
 * "platform". The parameterless constructor keeps the field defaults, Nova_PlatForm and
 * MobileTerminal, while RequestData passes ComputerTerminal explicitly.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class Source
{
    private PlatFormType _type = PlatFormType.Nova_PlatForm;
    private PlatForm _platForm = PlatForm.MobileTerminal;

    /// <summary>
    /// Overrides both field defaults through the property setters.
    /// </summary>
    public Source(PlatFormType type, PlatForm platform)
    {
        Type = type;
        PlatForm = platform;
    }

    public Source()
    {

    }

    /// <summary>
    /// 请求端类型（中心管理平台发送到终端的消息必须KEY值必为：0000000（7个0））
    /// </summary>
    [JsonProperty("type")]
    public PlatFormType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    /// <summary>
    /// 平台设备类型
    /// </summary>
    [JsonProperty("platform")]
    public PlatForm PlatForm
    {
        get { return _platForm; }
        set { _platForm = value; }
    }

}
