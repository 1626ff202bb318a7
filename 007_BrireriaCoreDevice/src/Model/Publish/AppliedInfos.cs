namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 终端为本次发布分配的方案（标识、名称、上传目录）
/// </summary>
public class AppliedInfos
{
    /// <summary>
    /// These are public fields, not properties. Newtonsoft binds them by these exact names.
    /// </summary>
    public string identifier;

    public string name;

    public string uploadUrl;
}
