using Brireria.UI.Program.Helper;

namespace Brireria.UI.Program.ViewModel.RightProperty.Office;

/// <summary>
/// Property panel of a Word document widget: the common office settings, plus rebuilding the page
/// pictures when the widget's size changes.
/// </summary>
public class WordPropertyControlViewModel : OfficePropertyControlViewModel
{
    /// <summary>Converts the document to pictures again at the widget's current size.</summary>
    public void ReloadOfficePictureList()
    {
        if (SelectWidget != null)
        {
            OfficeToImageGroupHelper.OfficeToImageGroup(SelectWidget, _ => { });
        }
    }
}
