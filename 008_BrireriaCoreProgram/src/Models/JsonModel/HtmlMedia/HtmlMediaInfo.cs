namespace Brireria.Core.Program.Models.JsonModel.HtmlMedia;

/// <summary>
/// Metadata of a web-page widget: how often the page is loaded again, in milliseconds
/// (the editor shows it in minutes).
/// </summary>
public class HtmlMediaInfo
{
    public long RefreshPeriod { get; set; }
}
