// Stand-in for ReoGrid's font family manager (unvell.ReoGrid, not served here): keeps the font
// files registered for the grid by family name.
using System;
using System.Collections.Concurrent;

namespace unvell.ReoGrid.FontFamilyManager
{
    public class FontManager
    {
        private readonly ConcurrentDictionary<string, string> _fonts = new(StringComparer.OrdinalIgnoreCase);

        public static FontManager Instance { get; } = new();

        public void AddFont(string familyName, string fontPath) => _fonts[familyName] = fontPath;

        public void RemoveFont(string familyName) => _fonts.TryRemove(familyName, out _);
    }
}
