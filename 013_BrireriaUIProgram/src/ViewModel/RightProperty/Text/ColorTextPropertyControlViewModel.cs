/*
 * Gives the colour-text panel its entrance-animation and scroll-type choices in the constructor,
 * before any widget is selected, so OnSetWidgetData can match the widget's values against them.
 * All saving comes from TextPropertyBaseViewModel.
 */
namespace Brireria.UI.Program.ViewModel.RightProperty.Text
{
    /// <summary>
    /// 炫彩文字属性面板：与文本面板相同（进场动画、滚动方式、文本编辑区）。
    /// </summary>
    public class ColorTextPropertyControlViewModel : TextPropertyBaseViewModel
    {
        public ColorTextPropertyControlViewModel()
        {
            InAnimationTypeList = new System.Collections.ObjectModel.ObservableCollection<Brireria.Core.Program.Models.JsonModel.MemberValue>(new Brireria.Core.Program.Models.JsonModel.MemberValue().GetAnimationTypeList());
            ScrollTypeList = new System.Collections.ObjectModel.ObservableCollection<Brireria.Core.Program.Models.JsonModel.MemberValue>(new Brireria.Core.Program.Models.JsonModel.MemberValue().GetScrollType10());
        }
    }
}
