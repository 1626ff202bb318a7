/*
 * A lookless control that holds a fill brush (lime green by default) and a drop-shadow colour
 * (green by default). Its default style key points to the template that draws them, and the class
 * itself has no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.UI.Common.Component.Controls;

public class LightEllipse : Control
{
    


    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(LightEllipse),
            new PropertyMetadata(Brushes.LimeGreen));

    public static readonly DependencyProperty DropShadowColorProperty =
        DependencyProperty.Register(nameof(DropShadowColor), typeof(Color), typeof(LightEllipse),
            new PropertyMetadata(Colors.Green));

    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public Color DropShadowColor
    {
        get => (Color)GetValue(DropShadowColorProperty);
        set => SetValue(DropShadowColorProperty, value);
    }


    static LightEllipse()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LightEllipse),new FrameworkPropertyMetadata(typeof(LightEllipse)));
    }
}
