namespace Brireria.Core.Program.Models.JsonModel.HtmlMedia;

public class HtmlMediaInfo
{
}
