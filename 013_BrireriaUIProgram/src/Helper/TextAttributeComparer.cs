using System;
using System.Collections.Generic;
using System.Linq;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// Two table cell styles are the same when colours, alignments and font (family, bold, italic,
/// underline, size within 0.0001) match; the Key is not compared.
/// </summary>
public class TextAttributeComparer : IEqualityComparer<TextAttribute>
{
    private const double SizeEpsilon = 0.0001;

    public static TextAttributeComparer Default { get; } = new TextAttributeComparer();

    public bool Equals(TextAttribute? x, TextAttribute? y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }
        if (x == null || y == null)
        {
            return false;
        }
        return x.BackgroundColor == y.BackgroundColor &&
               x.HorizontalAlignment == y.HorizontalAlignment &&
               x.TextColor == y.TextColor &&
               x.VertialAlignment == y.VertialAlignment &&
               (x.Font?.Family ?? new List<string>()).SequenceEqual(y.Font?.Family ?? new List<string>()) &&
               x.Font?.IsBold == y.Font?.IsBold &&
               x.Font?.IsItalic == y.Font?.IsItalic &&
               x.Font?.IsUnderLine == y.Font?.IsUnderLine &&
               Math.Abs((x.Font?.Size ?? 0) - (y.Font?.Size ?? 0)) < SizeEpsilon;
    }

    /// <summary>Size is left out so that sizes equal within the epsilon hash alike.</summary>
    public int GetHashCode(TextAttribute obj)
    {
        return HashCode.Combine(obj.BackgroundColor, obj.HorizontalAlignment, obj.TextColor, obj.VertialAlignment,
            obj.Font?.IsBold, obj.Font?.IsItalic, obj.Font?.IsUnderLine);
    }
}
