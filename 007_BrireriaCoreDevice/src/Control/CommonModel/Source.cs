namespace brireria.Core.Device.Control.CommonModel;

/// <summary>
/// 请求来源（与 NetWork.Source 相同的 type/platform 结构）
/// </summary>
public class Source : brireria.Core.Device.Control.NetWork.Source
{
    public Source()
    {
    }

    public Source(CommonEnum.PlatFormType type, CommonEnum.PlatForm platform) : base(type, platform)
    {
    }
}
