/*
 * Configures a text property panel with IsJt set to true. It fills the entrance-animation and
 * scroll-type choice lists from MemberValue, preselects the first entry of each, and sets
 * MaxInAnimDuration to 1000.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.UI.Program.ViewModel.RightProperty.Text
{
    public class TextJtPropertyControlViewModel : TextPropertyBaseViewModel
    {
        public TextJtPropertyControlViewModel()
        {
            IsJt = true;
            InAnimationTypeList = new System.Collections.ObjectModel.ObservableCollection<MemberValue>(MemberValue.GetJtAnimationTypeList());
            // Indexing with [0] requires GetJtAnimationTypeList to return at least one entry; the
            // same holds for GetScrollType10 below.
            SelectedAnimationType = InAnimationTypeList[0];
            MaxInAnimDuration = 1000;
            ScrollTypeList = new System.Collections.ObjectModel.ObservableCollection<MemberValue>(new MemberValue().GetScrollType10());
            SelectedScrollType = ScrollTypeList[0];
        }
    }
}
