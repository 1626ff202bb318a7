namespace Brireria.UI.Common.Component.Buttons
{
    /// <summary>
    /// 文档列表里一个文档的切换按钮；主题按类型给它文档卡片的样式。
    /// </summary>
    public class DocumentToggleImageButton : TwoImageToggleButton
    {
    }
}
