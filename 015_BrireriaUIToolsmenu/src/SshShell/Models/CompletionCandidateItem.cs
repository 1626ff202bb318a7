/*
 * A completion candidate pairs display text with the separate value to insert. Changing IsSelected
 * swaps TextBrush between two shared static brushes, so bound text colour follows selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;

namespace Brireria.UI.Toolsmenu.SshShell.Models;

/// <summary>
/// 远程命令补全候选项颜色绑定模型。
/// </summary>
public partial class CompletionCandidateItem : ObservableObject
{
    private static readonly SolidColorBrush DefaultBrush =
        new(Color.FromRgb(0xAE, 0xAE, 0xAE));
    private static readonly SolidColorBrush SelectedBrush =
        new(Color.FromRgb(0x66, 0xFF, 0xCC));

    [ObservableProperty]
    private string _display = string.Empty;

    public string CompletionValue { get; set; } = string.Empty;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private SolidColorBrush _textBrush = DefaultBrush;

    /// <summary>
    /// Called by the generated IsSelected setter, so TextBrush never has to be set by hand.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        TextBrush = value ? SelectedBrush : DefaultBrush;
    }
}
