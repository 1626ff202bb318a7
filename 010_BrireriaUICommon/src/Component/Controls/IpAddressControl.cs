/*
 * An IPv4 address editor built from four template text boxes, kept in two-way sync with the string
 * IP property. Edits in a box go through TextBoxBase_OnTextChanged, which normalizes each part and
 * writes a dotted string back to IP. Setting IP goes through IPChangedCallback into
 * SyncIpPropertyToTextBoxes, and _syncingIpFromBinding stops those writes from echoing back. Key
 * handlers move focus between boxes on Tab, on a period, on backspace in an empty box, and after
 * three characters, using currentNumbericTextBox, which each box's GotFocus keeps current. Text
 * containing dots is spread across the current box and the ones after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Common.Component.Controls;

public class IpAddressControl : System.Windows.Controls.Control
{
    private const string DefaultIP = "127.0.0.1";

    /// <summary>
    /// Because it binds two-way by default, a binding to IP gets edits from the boxes without
    /// setting Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty IPProperty = DependencyProperty.Register(
        nameof(IP), typeof(string), typeof(IpAddressControl),
        new FrameworkPropertyMetadata((string)"127.0.0.1",FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IPChangedCallback));

    public string IP
    {
        get { return (string)GetValue(IPProperty); }
        set { SetValue(IPProperty, value); }
    }
    

    /// <summary>
    /// Matches three octet-and-dot groups followed by a fourth octet, each 0–255 or whitespace.
    /// Only the start is anchored, so trailing text still matches.
    /// </summary>
    public static readonly Regex IpRegex =
        new Regex(
            @"^(((\d{1,2})|(1\d{1,2})|(2[0-4]\d)|(25[0-5])|(\s*))\.){3}((\d{1,2})|(1\d{1,2})|(2[0-4]\d)|(25[0-5])|(\s*))",
            RegexOptions.None, TimeSpan.FromSeconds(1));
    /// <summary>
    /// The whole text must be octets 0–255 (or blank) with optional dots around them. The preview
    /// handler uses it to decide whether to split a box's text across the boxes.
    /// </summary>
    private static readonly Regex PartIpRegex =
        new Regex(@"^(\.?(2[0-4]\d|25[0-5]|(1\d{2})|([1-9]?[0-9])|(\s*))\.?)+$",
            RegexOptions.None, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Accepts either a full dotted quad or a host name whose labels are 1–63 characters, do not
    /// start or end with a hyphen, and end in an alphabetic suffix of two or more letters.
    /// </summary>
    public static readonly Regex IpOrDomain = new Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$|^(?=.{1,253})(?!-)[A-Za-z0-9-]{1,63}(?<!-)(\.[A-Za-z]{2,})+$", RegexOptions.None, TimeSpan.FromSeconds(1));

    private Component.Textboxs.IPNumbericTextBox currentNumbericTextBox;
    private Component.Textboxs.IPNumbericTextBox IPPart1;
    private Component.Textboxs.IPNumbericTextBox IPPart2;
    private Component.Textboxs.IPNumbericTextBox IPPart3;
    private Component.Textboxs.IPNumbericTextBox IPPart4;
    /// <summary>
    /// The current box's index as captured on KeyDown. KeyUp compares against it to tell whether
    /// focus moved in between.
    /// </summary>
    private int indexOfTextBox;
    private bool _syncingIpFromBinding;
    /// <summary>
    /// Holds the found boxes in order part 1 to 4. Every navigation index refers to this list.
    /// </summary>
    private readonly List<Component.Textboxs.IPNumbericTextBox> numbericTextBoxs = [];

    static IpAddressControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(IpAddressControl), new FrameworkPropertyMetadata(typeof(IpAddressControl)));
    }

    public IpAddressControl()
    {
        // These handlers receive the key events that bubble up from the inner boxes.
        KeyUp += IpAddressControlKeyUp;
        KeyDown += IpAddressControlKeyDown;
        GotFocus += IpAddressControl_GotFocus;
    }

    /// <summary>
    /// Unhooks and forgets the old boxes so that a re-applied template does not leave them
    /// subscribed to this control.
    /// </summary>
    private void DetachTemplateParts()
    {
        for (int i = numbericTextBoxs.Count - 1; i >= 0; i--)
        {
            var textBox = numbericTextBoxs[i];
            if (textBox is not null)
            {
                textBox.PreviewTextChanged -= IPNumbericTextBox_OnPreviewTextChanged;
                textBox.GotFocus -= NumbericTextBox_GotFocus;
                textBox.TextChanged -= TextBoxBase_OnTextChanged;
            }
        }

        numbericTextBoxs.Clear();
        IPPart1 = null;
        IPPart2 = null;
        IPPart3 = null;
        IPPart4 = null;
        currentNumbericTextBox = null;
    }

    public override void OnApplyTemplate()
    {
        DetachTemplateParts();
        base.OnApplyTemplate();

        //获取模板中的子控件
        IPPart1 = GetTemplateChild("IPPart1") as Component.Textboxs.IPNumbericTextBox;
        if (IPPart1 != null)
        {
            numbericTextBoxs.Add(IPPart1);
            currentNumbericTextBox = IPPart1; //默认是第一个IP输入框
        }

        IPPart2 = GetTemplateChild("IPPart2") as Component.Textboxs.IPNumbericTextBox;
        if (IPPart2 != null)
        {
            numbericTextBoxs.Add(IPPart2);
        }

        IPPart3 = GetTemplateChild("IPPart3") as Component.Textboxs.IPNumbericTextBox;
        if (IPPart3 != null)
        {
            numbericTextBoxs.Add(IPPart3);
        }

        IPPart4 = GetTemplateChild("IPPart4") as Component.Textboxs.IPNumbericTextBox;
        if (IPPart4 != null)
        {
            numbericTextBoxs.Add(IPPart4);
        }

        foreach (var numbericTextBox in numbericTextBoxs)
        {
            numbericTextBox.PreviewTextChanged += IPNumbericTextBox_OnPreviewTextChanged;
            numbericTextBox.GotFocus += NumbericTextBox_GotFocus;
        }

        foreach (var iptextbox in numbericTextBoxs)
        {
            iptextbox.TextChanged += TextBoxBase_OnTextChanged;
        }

        // IPChangedCallback does nothing while IPPart1 is null, so a value set before the template
        // existed is pushed into the boxes here.
        SyncIpPropertyToTextBoxes(IP ?? string.Empty);
    }

    private void IpAddressControl_GotFocus(object sender, RoutedEventArgs e)
    {
        currentNumbericTextBox?.Focus();
    }

    #region 事件

    /// <summary>
    /// Tab moves to the next box and selects its text. On the last box the handler returns
    /// unhandled, so Tab leaves the control. Space is swallowed.
    /// </summary>
    private void IpAddressControlKeyDown(object sender, KeyEventArgs e)
    {
        indexOfTextBox = numbericTextBoxs.IndexOf(currentNumbericTextBox);

        if (e.Key == Key.Tab)
        {
            var currentIndex = numbericTextBoxs.IndexOf(currentNumbericTextBox);
            // This is the last-box test. If the current box is not in the list, IndexOf gives -1,
            // and -1 % 4 is -1 in C#, so focus goes to index 0.
            if (currentIndex % numbericTextBoxs.Count == numbericTextBoxs.Count -1)
            {
                return;
            }
            var nextIndex = (currentIndex + 1) % numbericTextBoxs.Count;
            numbericTextBoxs[nextIndex].Focus();
            if(!string.IsNullOrEmpty(numbericTextBoxs[nextIndex].Text))
            {
             
                numbericTextBoxs[nextIndex].SelectAll();
            }
            e.Handled= true;
        }
        else if (e.Key == Key.Space)
        {
            e.Handled= true;
        }
    }

    /// <summary>
    /// A period advances only from a non-empty box. Backspace or Delete in an empty box steps back,
    /// with the caret at the end. Any other non-navigation key advances once the box held three
    /// characters.
    /// </summary>
    private void IpAddressControlKeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Tab)
        {
            e.Handled = true;
            return;
        }
        if (e.Key == Key.OemPeriod ||e.Key == Key.Decimal)   //小键盘点号按键和  数字键盘上的.号按键
        {
            if (currentNumbericTextBox != null && currentNumbericTextBox.Text.Length > 0)
            {
                ProcessLeadingZeros(currentNumbericTextBox);
                var currentIndex = numbericTextBoxs.IndexOf(currentNumbericTextBox);
                if (currentIndex % numbericTextBoxs.Count == numbericTextBoxs.Count -1)
                {
                    return;
                }
                var nextIndex = (currentIndex + 1) % numbericTextBoxs.Count;
                numbericTextBoxs[nextIndex].Focus();
                if(!string.IsNullOrEmpty(numbericTextBoxs[nextIndex].Text))
                {

                    numbericTextBoxs[nextIndex].SelectAll();
                }
            }
        }
        else if (e.Key == Key.Delete || e.Key == Key.Back) //删除和回退
        {
            if (currentNumbericTextBox != null && currentNumbericTextBox.Text.Length == 0)
            {
                int currentIndex = numbericTextBoxs.IndexOf(currentNumbericTextBox);
                if (currentIndex > 0)
                {
                    var previousIndex = (currentIndex - 1) % numbericTextBoxs.Count;
                    numbericTextBoxs[previousIndex].Focus();
                    if(!string.IsNullOrEmpty(numbericTextBoxs[previousIndex].Text))
                    {
                        numbericTextBoxs[previousIndex].SelectionStart = numbericTextBoxs[previousIndex].Text.Length;
                    }
                    e.Handled = true;
                }
            }
        }
        else
        {
            if (currentNumbericTextBox != null &&
                e.Key is not (Key.Left or Key.Right or Key.Up or Key.Down or Key.Home or Key.End))
            {
                var currentIndex = numbericTextBoxs.IndexOf(currentNumbericTextBox);
                // The advance happens only if focus stayed in the box where the key went down, so
                // a release in a box just entered does not skip it.
                if(currentIndex == indexOfTextBox)
                {
                    string oldText = currentNumbericTextBox.Text;
                    ProcessLeadingZeros(currentNumbericTextBox);
                    // The length is taken before normalization, so typing "007" still advances
                    // even though the box shows "7".
                    if (oldText.Length >= 3)
                    {
                        if (currentIndex % numbericTextBoxs.Count == numbericTextBoxs.Count -1)
                        {
                            return;
                        }
                        var nextIndex = (currentIndex + 1) % numbericTextBoxs.Count;
                        numbericTextBoxs[nextIndex].Focus();
                        if (!string.IsNullOrEmpty(numbericTextBoxs[nextIndex].Text))
                        {
                            numbericTextBoxs[nextIndex].SelectAll();
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Examples: "000" becomes "0" and "012" becomes "12". Empty or non-numeric text is left as it
    /// is, because TryParse fails on it.
    /// </summary>
    private void ProcessLeadingZeros(Component.Textboxs.IPNumbericTextBox textBox)
    {
        string text = textBox.Text;

        if (text.Length > 1 &&
            text.All(c => c == '0')) // 如果文本由两个或更多的 '0' 组成
        {
            textBox.Text = "0";
        }
        else
        {
            // 如果文本不是 '0'，则去掉开头的 '0'
            if (int.TryParse(text, out int num))
            {
                textBox.Text = num.ToString();
            }
        }
    }

    /// <summary>
    /// 数字框获得焦点
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NumbericTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        currentNumbericTextBox = e.OriginalSource as Component.Textboxs.IPNumbericTextBox; //获取当前焦点的textbox
    }

    private void IPNumbericTextBox_OnPreviewTextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = sender as Component.Textboxs.IPNumbericTextBox; // 确认哪个控件的内容被更改（如果有多个可编辑的控件）

        if (PartIpRegex.IsTryMatch(textBox.Text))
        {
            var portionIpStrs = textBox.Text.Split('.');
            if (portionIpStrs.Length == 1) //输入12 则到需要输入后续的.  直接退出
            {
                return;
            }

            // This local shadows the field of the same name, so the index KeyDown captured stays
            // unchanged.
            var indexOfTextBox = numbericTextBoxs.IndexOf(textBox);
            int j = 0;

            for (var i = indexOfTextBox; i < numbericTextBoxs.Count; i++)
            {
                while (j < portionIpStrs.Length && string.IsNullOrEmpty(portionIpStrs[j]))
                {
                    j++;
                }

                if (j >= portionIpStrs.Length)
                {
                    return;
                }

                string val = portionIpStrs[j];

                if (val.Length > 1 && val.All(c => c == '0')) // 如果文本由两个或更多的 '0' 组成
                {
                    val = "0";
                }
                else
                {
                    // 如果文本不是 '0'，则去掉开头的 '0'
                    if (int.TryParse(val, out int num))
                    {
                        val = num.ToString();
                    }
                }

                // Each assignment raises TextChanged, so IP is rebuilt once per box written.
                numbericTextBoxs[i].Text = val;
                j++;
            }
        }
    }
    #endregion
    

    #region 事件处理
    public event EventHandler<string> IPValidated;
    public event EventHandler<string> IPInvalidated;

    protected virtual void OnIPValidated(string ip)
    {
        IPValidated?.Invoke(this, ip);
    }

    protected virtual void OnIPInvalidated(string ip)
    {
        IPInvalidated?.Invoke(this, ip);
    }
    /// <summary>
    /// Empty boxes stay empty between the dots. Example: boxes "010", "", "0", "00" give "10..0.0".
    /// IPValidated is raised with whatever string was built.
    /// </summary>
    private void TextBoxBase_OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (_syncingIpFromBinding)
        {
            return;
        }

        var part1 = IPPart1?.Text ?? string.Empty;
        var part2 = IPPart2?.Text ?? string.Empty;
        var part3 = IPPart3?.Text ?? string.Empty;
        var part4 = IPPart4?.Text ?? string.Empty;

        if (part1.All(c => c == '0') && part1.Length > 1)
        {
            part1 = "0";
        }

        if (part2.All(c => c == '0') && part2.Length > 1)
        {
            part2 = "0";
        }

        if (part3.All(c => c == '0') && part3.Length > 1)
        {
            part3 = "0";
        }

        if (part4.All(c => c == '0') && part4.Length > 1)
        {
            part4 = "0";
        }

        // 去掉前导零
        if (int.TryParse(part1, out int num1))
        {
            part1 = num1.ToString();
        }

        if (int.TryParse(part2, out int num2))
        {
            part2 = num2.ToString();
        }

        if (int.TryParse(part3, out int num3))
        {
            part3 = num3.ToString();
        }

        if (int.TryParse(part4, out int num4))
        {
            part4 = num4.ToString();
        }

        if (string.IsNullOrEmpty(part1) && string.IsNullOrEmpty(part2) && string.IsNullOrEmpty(part3) &&
            string.IsNullOrEmpty(part4))
        {
            // When all four boxes are empty, IP becomes the empty string rather than "...".
            IP = string.Empty;
            OnIPValidated(string.Empty);
            return;
        }

        var ip = $"{part1}.{part2}.{part3}.{part4}";
        // If IP changes, IPChangedCallback rewrites the boxes with normalized text while the flag
        // is set. Typing "0" then "1" therefore turns the box's "01" into "1" straight away.
        IP = ip;
        OnIPValidated(ip);
    }


    private static void IPChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        var control = dependencyObject as IpAddressControl;
        if (control is null) return;

        // A null IP is treated as empty, which clears all four boxes.
        var ip = dependencyPropertyChangedEventArgs.NewValue as string ?? string.Empty;
        control.SyncIpPropertyToTextBoxes(ip);
    }

    /// <summary>
    /// Missing parts become empty and parts beyond the fourth are ignored. Example: "10.0.00" fills
    /// 10, 0, 0 and "". Exceptions are swallowed, and finally resets the flag so that box edits
    /// update IP again.
    /// </summary>
    private void SyncIpPropertyToTextBoxes(string ip)
    {
        if (IPPart1 == null) return;

        _syncingIpFromBinding = true;
        try
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                if (IPPart1 != null) IPPart1.Text = string.Empty;
                if (IPPart2 != null) IPPart2.Text = string.Empty;
                if (IPPart3 != null) IPPart3.Text = string.Empty;
                if (IPPart4 != null) IPPart4.Text = string.Empty;
                return;
            }

            var parts = ip.Split('.');
            for (var i = 0; i < 4; i++)
            {
                var value = i < parts.Length ? parts[i] : string.Empty;
                if (value.Length > 1 && value.All(c => c == '0'))
                {
                    value = "0";
                }
                else if (int.TryParse(value, out var intValue))
                {
                    value = intValue.ToString();
                }

                switch (i)
                {
                    case 0:
                        if (IPPart1 != null) IPPart1.Text = value;
                        break;
                    case 1:
                        if (IPPart2 != null) IPPart2.Text = value;
                        break;
                    case 2:
                        if (IPPart3 != null) IPPart3.Text = value;
                        break;
                    case 3:
                        if (IPPart4 != null) IPPart4.Text = value;
                        break;
                }
            }
        }
        catch (Exception)
        {
            //ignore
        }
        finally
        {
            _syncingIpFromBinding = false;
        }
    }

    #endregion
}
