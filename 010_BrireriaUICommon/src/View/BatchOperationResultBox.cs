/*
 * A borderless, transparent, always-on-top notice window built entirely in code. It shows a
 * wrapped message and, when an action is given, a details button that runs that action. The status
 * picks the colours: green for Success, blue for Processing, red for anything else. The window
 * never takes activation and sizes itself to its content; the caller sets its position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// 批量操作结果提示：显示结果状态与说明，有详情时提供"查看详情"按钮。由 BatchOperationResultManager 打开和关闭。
    /// </summary>
    public class BatchOperationResultBox : Window
    {
        /// <summary>
        /// 操作结果。Callers name the same results differently; those names share one value.
        /// </summary>
        public enum OperationStatus
        {
            Success,
            Processing,
            Failure,

            /// <summary>
            /// Each alias shares its target's value, so a status passed as Failed or Error takes
            /// the same red Failure colours.
            /// </summary>
            OperationSuccessful = Success,
            Error = Failure,
            Fail = Failure,
            Failed = Failure,
            FAILED = Failure,
        }

        public BatchOperationResultBox(OperationStatus status, string message, Action? detailAction)
        {
            Status = status;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            // Showing the notice leaves keyboard focus in the window the user is working in.
            ShowActivated = false;
            Topmost = true;
            // With the message capped at 480 wide and wrapping, a long message makes the notice
            // taller, not wider.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, VerticalAlignment = VerticalAlignment.Center };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(text);
            if (detailAction != null)
            {
                // The button runs the caller's action and does not close the notice itself.
                var detailButton = new Button { Content = ResourceDictionaryManager.GetResource("Common_ViewDetails", "Details"), Margin = new Thickness(12, 0, 0, 0) };
                detailButton.Click += (_, _) => detailAction();
                panel.Children.Add(detailButton);
            }

            Content = new Border
            {
                Child = panel,
                Padding = new Thickness(12, 8, 12, 8),
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
                Background = status switch
                {
                    OperationStatus.Success => new SolidColorBrush(Color.FromRgb(0xE8, 0xF7, 0xEE)),
                    OperationStatus.Processing => new SolidColorBrush(Color.FromRgb(0xE8, 0xF1, 0xFD)),
                    _ => new SolidColorBrush(Color.FromRgb(0xFD, 0xEC, 0xEC)),
                },
                BorderBrush = status switch
                {
                    OperationStatus.Success => Brushes.MediumSeaGreen,
                    OperationStatus.Processing => Brushes.SteelBlue,
                    _ => Brushes.IndianRed,
                },
            };
        }

        /// <summary>
        /// Fixed at construction.
        /// </summary>
        public OperationStatus Status { get; }
    }
}
