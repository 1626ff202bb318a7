/*
 * Computes where a maximized window sits and how large it is from the monitor and work-area edges.
 * It also picks a work area from the mouse's monitor or falls back to another one.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Brireria.Base.Utils.Helper.Window;

public readonly record struct WindowMaximizeMetrics(
    int MaxPositionX,
    int MaxPositionY,
    int MaxSizeX,
    int MaxSizeY);

public static class WindowMaximizeMetricsCalculator
{
    public static WindowMaximizeMetrics Calculate(
        int monitorLeft,
        int monitorTop,
        int monitorRight,
        int monitorBottom,
        int workLeft,
        int workTop,
        int workRight,
        int workBottom)
    {
        // Position is relative to the monitor: monitor left 0, work left 40 and work right 1920
        // give X 40 and width 1880.
        return new WindowMaximizeMetrics(
            workLeft - monitorLeft,
            workTop - monitorTop,
            workRight - workLeft,
            workBottom - workTop);
    }
}

public static class WindowWorkingAreaResolver
{
    public static Rectangle ResolveWorkingArea(
        Func<Rectangle?> mouseAreaProvider,
        Func<Rectangle> handleAreaProvider)
    {
        // An exception or a null from the mouse provider falls back to the handle provider.
        try
        {
            var mouseArea = mouseAreaProvider?.Invoke();
            if (mouseArea is { } area)
                return area;
        }
        catch
        {
        }

        return handleAreaProvider.Invoke();
    }
}
