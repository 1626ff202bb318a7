using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Helper;

/// <summary>
/// The editor's icon of a media type, in the UI.Resource assembly.
/// </summary>
public static class IconHelper
{
    public static string GetIconPath(MediaTypeEnum mediaType) =>
        $"pack://application:,,,/UI.Resource;component/Image/Common/Widget_{mediaType}.png";
}
