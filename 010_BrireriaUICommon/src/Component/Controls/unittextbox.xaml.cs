/*
 * Holds two string dependency properties, Text and Unit, both empty by default, which users of the
 * control can set or bind.
 */
using System.Windows;
using System.Windows.Controls;


namespace Brireria.UI.Common.Component.Controls;

/// <summary>
/// UnitTextBox.xaml 的交互逻辑
/// </summary>
public partial class UnitTextBox : UserControl
{
    public UnitTextBox()
    {
        // Loads the content declared in the markup half of this partial class.
        InitializeComponent();
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set { SetValue(TextProperty, value); }
    }

    public string Unit
    {
        get => (string)GetValue(UnitProperty);
        set { SetValue(UnitProperty, value); }
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(UnitTextBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register("Unit", typeof(string), typeof(UnitTextBox), new PropertyMetadata(string.Empty));

}
