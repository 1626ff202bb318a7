using System.Collections.Generic;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// Fonts a preview needs, collected while the program is converted.
    /// </summary>
    public class PriviewFonts
    {
        public List<FontInfo> FontInfos { get; set; } = new();
    }

    public class FontInfo
    {
        public string FontName { get; set; }

        public string FontPath { get; set; }
    }
}
