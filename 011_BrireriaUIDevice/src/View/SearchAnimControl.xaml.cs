/*
 * Draws a repeating search pulse from three ellipses, recomputing each one's size and opacity on
 * every tick of its own animation clock. Each clock runs a three-second cycle forever and starts
 * one second after the previous circle's, which keeps the rings evenly staggered. Sizes are
 * fractions of the control's current ActualWidth, so the pulse scales with the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// SearchAnimControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchAnimControl : UserControl
    {
        // 圆圈的最小半径和最大半径
        public double InitialRadius { get; set; } = 25;
        public double MaxRadius { get; set; } = 100;

        // 动画的持续时间 定值为3
        private const double AnimationDuration = 3;

        // 控件动画最大宽度
        private double MaxAnimWidth => ActualWidth;

        public SearchAnimControl()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // 启动动画
            StartAnimation(Circle1, 0);
            StartAnimation(Circle2, 1);
            StartAnimation(Circle3, 2);
        }

        private void StartAnimation(Ellipse circle, double beginTime)
        {
            // 创建动画
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(AnimationDuration),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                RepeatBehavior = RepeatBehavior.Forever
            };

            // 创建时钟
            var clock = animation.CreateClock();

            clock.CurrentTimeInvalidated += (sender, e) =>
            {
                if (sender is Clock clock)
                {
                    // Ticks with no current time are skipped, leaving the circle as it was.
                    if (clock.CurrentTime.HasValue)
                    {
                        // 圆圈大小的比例是从 1 变到 0
                        TimeSpan ts = clock.CurrentTime.Value;

                        // 设置圆圈的大小 根据 ts 值变化
                        double currentRatio = ts.TotalSeconds / AnimationDuration;

                        // Over one cycle, size grows linearly from 35% to 85% of the width while
                        // opacity falls from 1 to 0. For example, at 1.5 s the ratio is 0.5, which
                        // gives 0.6 of the width and opacity 0.5.
                        double currentSizeRatio = 0.35 + currentRatio / 2;

                        circle.Width = currentSizeRatio * MaxAnimWidth;
                        circle.Height = currentSizeRatio * MaxAnimWidth;
                        circle.Opacity = 1 - currentRatio;
                        circle.Visibility = Visibility.Visible;
                    }
                }
            };
            circle.RenderTransform = new ScaleTransform();
            circle.RenderTransform.ApplyAnimationClock(UIElement.OpacityProperty, clock);
        }
    }
}
