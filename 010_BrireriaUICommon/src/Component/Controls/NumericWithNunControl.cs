/*
 * Extends NumericControl so that, once its template is applied, PART_TextBox shows DisplayText
 * instead of the number whenever DisplayText is not blank, and Value's plain ToString otherwise.
 * The text is rewritten when DisplayText changes and on every TextChanged that happens while the
 * box lacks keyboard focus, so a label stays in place while the user is not editing. The key-down
 * handler is an empty virtual hook that subclasses can override.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brireria.UI.Common.Component.Controls;

[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
[TemplatePart(Name = "PART_ButtonUp", Type = typeof(ButtonBase))]
[TemplatePart(Name = "PART_ButtonDown", Type = typeof(ButtonBase))]
public class NumericWithNunControl : NumericControl
{
    private TextBox? PART_TextBox;

    public NumericWithNunControl()
    {
        // Set per instance so this class's own style, not the base class's, supplies the template.
        DefaultStyleKey = typeof(NumericWithNunControl);
    }

    public static readonly DependencyProperty DisplayTextProperty =
        DependencyProperty.Register("DisplayText", typeof(string), typeof(NumericWithNunControl),
                                    new PropertyMetadata(string.Empty, OnDisplayTextChanged));

    public string DisplayText
    {
        get { return (string)GetValue(DisplayTextProperty); }
        set { SetValue(DisplayTextProperty, value); }
    }


    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        PART_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
        if (PART_TextBox != null)
        {
            PART_TextBox.PreviewKeyDown += PART_TextBox_PreviewKeyDown;
            PART_TextBox.TextChanged += PART_TextBox_TextChanged;
            // Fills the newly found box right away, since DisplayText may have been set before the
            // template existed.
            UpdateTextBoxText();
        }
        var btnUp = GetTemplateChild("PART_ButtonUp") as ButtonBase;
        var btnDown = GetTemplateChild("PART_ButtonDown") as ButtonBase;
    }
    /// <summary>
    /// Empty by default; subclasses can override it to filter keys in PART_TextBox.
    /// </summary>
    protected virtual void PART_TextBox_PreviewKeyDown(object sender, KeyEventArgs e) { }
    protected virtual void PART_TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Rewrites Text from inside TextChanged while the user is not typing in the box, so
        // DisplayText or Value is shown again. Setting the same text again raises no second
        // TextChanged, so this does not loop.
        if (PART_TextBox?.IsKeyboardFocusWithin != true)
        {
            UpdateTextBoxText();
        }
    }
    private void UpdateTextBoxText()
    {
        if (PART_TextBox != null)
        {
            // Whitespace-only DisplayText counts as blank, so the number is shown then.
            PART_TextBox.Text = string.IsNullOrWhiteSpace(DisplayText) ? Value.ToString() : DisplayText;
        }
    }
    /// <summary>
    /// Runs only after the control has a template part; before that UpdateTextBoxText finds no box
    /// and does nothing.
    /// </summary>
    private static void OnDisplayTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NumericWithNunControl control)
        {
            control.UpdateTextBoxText();
        }
    }
}
