/*
 * A slider that positions its own template parts: a thumb moved through its left margin, a
 * progress border whose width follows the thumb, and a left icon chosen from the minimum, maximum
 * or default image. Value changes, size changes, image property changes and template application
 * all lead to UpdateThumbPosition and UpdateThumbImage. Dragging the thumb turns pixel deltas into
 * value deltas. A click on the track jumps the value to that point, except in the first tenth of
 * the range, where it toggles between zero and the value saved in _oldValue. Until the template
 * parts are found, both update methods return without doing anything.
 */
namespace Brireria.UI.Common.Component.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// UpdateThumbPosition needs all four parts, so if any one is missing from the template the
    /// thumb and progress track are never positioned.
    /// </summary>
    [TemplatePart(Name = "PART_TrackBackground", Type = typeof(Border))]
    [TemplatePart(Name = "PART_ProgressTrack", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_DefaultLeftIcon", Type = typeof(Image))]
    public class ImageSlider : System.Windows.Controls.Slider
    {
        /// <summary>
        /// UpdateThumbImage writes this property, so a value set from outside is replaced on the
        /// next update. When UpdateThumbImage writes it, the change callback runs again. The
        /// recursion stops because WPF raises the callback only when the value actually differs.
        /// </summary>
        public static readonly DependencyProperty CurrentLeftIconProperty =
            DependencyProperty.Register(nameof(CurrentLeftIcon), typeof(ImageSource), typeof(ImageSlider),
                new PropertyMetadata(null, OnThumbImageChanged));

        public static readonly DependencyProperty DefaultLeftIconProperty =
            DependencyProperty.Register(nameof(DefaultLeftIcon), typeof(ImageSource), typeof(ImageSlider),
                new PropertyMetadata(null, OnThumbImageChanged));

        public static readonly DependencyProperty ThumbImageProperty =
            DependencyProperty.Register(nameof(ThumbImage), typeof(ImageSource), typeof(ImageSlider),
                new PropertyMetadata(null, OnThumbImageChanged));

        public static readonly DependencyProperty MinThumbImageProperty =
            DependencyProperty.Register(nameof(MinThumbImage), typeof(ImageSource), typeof(ImageSlider),
                new PropertyMetadata(null, OnThumbImageChanged));

        public static readonly DependencyProperty MaxThumbImageProperty =
            DependencyProperty.Register(nameof(MaxThumbImage), typeof(ImageSource), typeof(ImageSlider),
                new PropertyMetadata(null, OnThumbImageChanged));

        /// <summary>
        /// The default of 14 is used as the thumb width in UpdateThumbPosition while the thumb has
        /// not yet been measured.
        /// </summary>
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register(nameof(ThumbSize), typeof(double), typeof(ImageSlider),
                new PropertyMetadata(14.0, OnThumbSizeChanged));

        public static readonly DependencyProperty TrackBackgroundColorProperty =
            DependencyProperty.Register(nameof(TrackBackgroundColor), typeof(Brush), typeof(ImageSlider),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E5E5"))));

        public static readonly DependencyProperty ProgressForegroundColorProperty =
            DependencyProperty.Register(nameof(ProgressForegroundColor), typeof(Brush), typeof(ImageSlider),
                new PropertyMetadata(new SolidColorBrush(Colors.White)));

        static ImageSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageSlider), new FrameworkPropertyMetadata(typeof(ImageSlider)));
        }

        private Border _trackBackground;
        private Border _progressTrack;
        private Thumb _thumb;
        private Image _defaultLeftIcon;

        /// <summary>
        /// Holds the value from before a mute-zone click set it to zero. It starts at 0, so
        /// restoring before any mute restores 0.
        /// </summary>
        private double _oldValue;

        public ImageSource CurrentLeftIcon
        {
            get { return (ImageSource)GetValue(CurrentLeftIconProperty); }
            set { SetValue(CurrentLeftIconProperty, value); }
        }

        public ImageSource DefaultLeftIcon
        {
            get { return (ImageSource)GetValue(DefaultLeftIconProperty); }
            set { SetValue(DefaultLeftIconProperty, value); }
        }

        public ImageSource ThumbImage
        {
            get { return (ImageSource)GetValue(ThumbImageProperty); }
            set { SetValue(ThumbImageProperty, value); }
        }

        public ImageSource MinThumbImage
        {
            get { return (ImageSource)GetValue(MinThumbImageProperty); }
            set { SetValue(MinThumbImageProperty, value); }
        }

        public ImageSource MaxThumbImage
        {
            get { return (ImageSource)GetValue(MaxThumbImageProperty); }
            set { SetValue(MaxThumbImageProperty, value); }
        }

        public double ThumbSize
        {
            get { return (double)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public Brush TrackBackgroundColor
        {
            get { return (Brush)GetValue(TrackBackgroundColorProperty); }
            set { SetValue(TrackBackgroundColorProperty, value); }
        }

        public Brush ProgressForegroundColor
        {
            get { return (Brush)GetValue(ProgressForegroundColorProperty); }
            set { SetValue(ProgressForegroundColorProperty, value); }
        }

        /// <summary>
        /// Both casts test the same object. The handler repositions the thumb, then picks the icon.
        /// </summary>
        private static void OnThumbImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var imageSlider = d as ImageSlider;


            if (d is not ImageSlider BrireriaImageSlider) return;
            BrireriaImageSlider.UpdateThumbPosition();
            if (imageSlider == null)
                return;
            imageSlider.UpdateThumbImage();
        }

        private static void OnThumbSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImageSlider)?.UpdateThumbPosition();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_thumb != null)
            {
                _thumb.DragDelta -= Thumb_DragDelta;
                _thumb.MouseEnter -= Thumb_MouseEnter;
                _thumb.MouseLeave -= Thumb_MouseLeave;
                _thumb.MouseLeftButtonDown -= Thumb_MouseLeftButtonDown;
            }

            if (_trackBackground != null)
            {
                _trackBackground.MouseLeftButtonDown -= TrackBackground_MouseLeftButtonDown;
            }

            // A part that is absent or of another type becomes null, and every handler that checks
            // for it then does nothing.
            _trackBackground = GetTemplateChild("PART_TrackBackground") as Border;
            _progressTrack = GetTemplateChild("PART_ProgressTrack") as Border;
            _thumb = GetTemplateChild("PART_Thumb") as Thumb;
            _defaultLeftIcon = GetTemplateChild("PART_DefaultLeftIcon") as Image;

            if (_thumb != null)
            {
                _thumb.DragDelta += Thumb_DragDelta;
                _thumb.MouseEnter += Thumb_MouseEnter;
                _thumb.MouseLeave += Thumb_MouseLeave;
                // Pressing on the thumb runs the track-click logic too, with the pointer position
                // measured against the track.
                _thumb.PreviewMouseLeftButtonDown += Thumb_MouseLeftButtonDown;
            }

            if (_trackBackground != null)
            {
                _trackBackground.MouseLeftButtonDown += TrackBackground_MouseLeftButtonDown;
            }

            // Earlier value changes returned early because the parts were null, so the layout and
            // icon are brought up to date here.
            UpdateThumbPosition();
            UpdateThumbImage();
        }

        private void Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TrackBackground_MouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Scales the pixel change by the range over the travel width (track minus thumb). Example:
        /// track 214, thumb 14, range 0..100, a drag of 20px adds 20 / 200 * 100 = 10 to Value.
        /// Setting Value also runs OnValueChanged.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_thumb == null || _progressTrack == null || _trackBackground == null)
                return;

            double offsetX = this.Value +
                             e.HorizontalChange / (_trackBackground.ActualWidth - _thumb.ActualWidth) *
                             (this.Maximum - this.Minimum);
            offsetX = Math.Max(this.Minimum, Math.Min(this.Maximum, offsetX));

            this.Value = offsetX;

            UpdateThumbImage();
        }

        /// <summary>
        /// Maps the click X over the full track width into the range. Example: width 200, range
        /// 0..100, a click at 150 gives 75.
        /// </summary>
        private void TrackBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_thumb == null || _progressTrack == null || _trackBackground == null)
                return;

            Point clickPosition = e.GetPosition(_trackBackground);
            double offsetX = this.Minimum + clickPosition.X / _trackBackground.ActualWidth * (this.Maximum - this.Minimum);
            offsetX = Math.Max(this.Minimum, Math.Min(this.Maximum, offsetX));

            // The mute zone is the first tenth of the range (0..10 on a 0..100 slider).
            if (offsetX <= this.Minimum + (this.Maximum - this.Minimum) / 10)
            {
                // Toggle example: Value 60 and a click at x=10 on a 200px track gives 5, which is
                // at most 10, so 60 is saved and Value becomes 0. A second click there restores
                // 60.
                if (Value == 0)
                {
                    Value = _oldValue;
                }
                else
                {
                    _oldValue = Value;
                    Value = 0;
                }
            }
            else
            {
                Value = offsetX;
            }

            // These calls also cover a click that leaves Value unchanged, since OnValueChanged
            // does not fire in that case.
            UpdateThumbPosition();
            UpdateThumbImage();
        }

        /// <summary>
        /// Mouse.OverrideCursor is application-wide, so it is cleared again on leave.
        /// </summary>
        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdateThumbPosition();
            UpdateThumbImage();
        }

        /// <summary>
        /// The thumb offset depends on ActualWidth, so a resize must recompute it.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateThumbPosition();
        }

        /// <summary>
        /// The offset is the value's fraction of the range times the travel width. Example: Value
        /// 25 on 0..100, track 214, thumb 14 gives a margin of 50 and a progress width of 57, so
        /// the fill ends at the thumb's centre.
        /// </summary>
        private void UpdateThumbPosition()
        {
            if (_thumb == null || _progressTrack == null || _trackBackground == null || _defaultLeftIcon == null)
                return;

            var thumbWidth = _thumb.ActualWidth;
            var groundWidth = _trackBackground.ActualWidth;

            // ActualWidth is 0 before layout, so ThumbSize is used in its place.
            if (thumbWidth == 0)
            {
                var templatedParent = _thumb.TemplatedParent as ImageSlider;
                if (templatedParent != null)
                {
                    thumbWidth = templatedParent.ThumbSize;
                }
            }

            // Before layout, the slider's Maximum is used as the track's pixel width.
            if (groundWidth == 0)
            {
                var templatedParent = _trackBackground.TemplatedParent as ImageSlider;
                if (templatedParent != null)
                {
                    groundWidth = templatedParent.Maximum;
                }
            }

            double offsetX = (this.Value - this.Minimum) / (this.Maximum - this.Minimum) * (groundWidth - thumbWidth);

            _thumb.Margin = new Thickness(offsetX, 0, 0, 0);
            _progressTrack.Width = offsetX + ((1.0 / 2) * thumbWidth);
        }

        /// <summary>
        /// A tolerance of 0.01 counts values near either end as that end. When the matching image
        /// is null, the default icon is used.
        /// </summary>
        private void UpdateThumbImage()
        {
            if (_thumb == null)
                return;

            if (this.Value <= (this.Minimum + 0.01) && MinThumbImage != null)
            {
                CurrentLeftIcon = MinThumbImage;
            }
            else if (this.Value >= (this.Maximum - 0.01) && MaxThumbImage != null)
            {
                // At the maximum the maximum image is shown.
                CurrentLeftIcon = MaxThumbImage;
            }
            else
            {
                CurrentLeftIcon = DefaultLeftIcon;
            }
        }

    }
}
