using System.Runtime.Serialization;

namespace brireria.Core.Device.Model.Protocol;

/// <summary>
/// DataMember names are read only by DataContract serializers. Newtonsoft applies them only when
/// the class also has [DataContract].
/// </summary>
internal class GatewayResultData
{
    /// <summary>
    ///     返回码
    /// </summary>
    [DataMember(Name = "code")]
    public int Code { get; set; }

    /// <summary>
    ///     返回内容
    /// </summary>
    [DataMember(Name = "data")]
    public object Data { get; set; }

    /// <summary>
    ///     消息
    /// </summary>
    [DataMember(Name = "message")]
    public string Message { get; set; }
}
