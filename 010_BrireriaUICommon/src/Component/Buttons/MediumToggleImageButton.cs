namespace Brireria.UI.Common.Component.Buttons
{
    /// <summary>
    /// 素材库里一个素材的切换按钮；主题按类型给它素材卡片的样式。
    /// </summary>
    public class MediumToggleImageButton : TwoImageToggleButton
    {
    }
}
