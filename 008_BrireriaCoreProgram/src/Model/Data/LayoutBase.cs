namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// A rectangle in pixels.
/// </summary>
public class LayoutBase
{
    public int X { get; set; }

    public int Y { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }
}
