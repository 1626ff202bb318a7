using System;

namespace Brireria.Core.Program.JtProgram;

/// <summary>
/// One widget of a JT page: its window in pixels (X, Y, W, H), its number on the page (Z) and its
/// play time in ms. JtProgram fills these from the widget's layout before ToTrafficModel.
/// </summary>
public abstract class JtWidgetContainer : IJtTranslator
{
    /// <summary>
    /// The widget of the program this line stands for.
    /// </summary>
    public Guid Uuid { get; set; }

    public int X { get; set; }

    public int Y { get; set; }

    public int W { get; set; }

    public int H { get; set; }

    public int Z { get; set; }

    public long Duration { get; set; }

    public abstract string ToTrafficProtocol();

    public abstract JtTranslatorCode ToTrafficModel<T>(T translateData);
}
