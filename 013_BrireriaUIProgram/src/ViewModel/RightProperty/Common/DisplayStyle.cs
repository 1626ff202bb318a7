namespace Brireria.UI.Program.ViewModel.RightProperty.Common
{
    /// <summary>
    /// Display style code passed to a preview widget's SetDisplayStyle; the numbers follow
    /// Brireria.Core.Program.Models.Enums.SwitchingType (PAGE_SWITCH 0, SCROLL 1, STATIC 2).
    /// </summary>
    public enum DisplayStyle
    {
        DS_PAGE_SWITCH = 0,
        DS_SCROLL = 1,
        DS_STATIC_IMAGE = 2
    }
}
