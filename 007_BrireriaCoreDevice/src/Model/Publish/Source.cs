namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 请求来源，按小写属性名序列化（type 请求端类型，platform 平台，platformVersion 客户端版本）
/// </summary>
public class Source
{
    public int type { get; set; }

    public int platform { get; set; }

    public string platformVersion { get; set; }
}
