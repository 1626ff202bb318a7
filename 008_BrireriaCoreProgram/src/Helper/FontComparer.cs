using System;
using System.Collections;
using Brireria.UI.Program.Models;

namespace Brireria.Core.Program.Helper;

/// <summary>
/// Order of the font list: recently used fonts first (most recent first), then the shipped
/// default fonts, system fonts and custom fonts, each by display name.
/// </summary>
public class FontComparer : IComparer
{
    public int Compare(object? x, object? y)
    {
        if (x is not TerminalFontInfo a || y is not TerminalFontInfo b)
        {
            return 0;
        }
        int result = a.RecentOrder.CompareTo(b.RecentOrder);
        if (result == 0)
        {
            result = a.FontType.CompareTo(b.FontType);
        }
        return result != 0 ? result : string.Compare(a.FontDisplayName, b.FontDisplayName, StringComparison.CurrentCultureIgnoreCase);
    }
}
