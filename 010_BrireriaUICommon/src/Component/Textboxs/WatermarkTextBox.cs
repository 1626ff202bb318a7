/*
 * Shows the Watermark string in gray over a text box while the text is empty, the box has no
 * keyboard focus and Watermark is not empty. Loading, focus gain and loss, text edits and changes
 * to Watermark all call UpdateWatermark. UpdateWatermark adds or removes one adorner on the box's
 * adorner layer and asks it to redraw. The adorner reads the box's font, padding, border and
 * height each time it renders, so the drawn text follows the box's current look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// 带水印的文本框：文本为空且没有键盘焦点时显示 Watermark。
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(WatermarkTextBox),
                new PropertyMetadata(string.Empty, (d, _) => ((WatermarkTextBox)d).UpdateWatermark()));

        /// <summary>
        /// Non-null exactly while the watermark is shown, so the layer never holds two adorners
        /// from this box.
        /// </summary>
        private WatermarkAdorner? _adorner;

        public WatermarkTextBox()
        {
            // An adorner layer may not exist before the box is loaded; earlier calls return early,
            // and this call adds the watermark once there is a layer.
            Loaded += (_, _) => UpdateWatermark();
            GotKeyboardFocus += (_, _) => UpdateWatermark();
            LostKeyboardFocus += (_, _) => UpdateWatermark();
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            // With no layer yet there is nothing to draw on; a later trigger such as Loaded
            // retries.
            if (layer == null)
            {
                return;
            }

            bool show = string.IsNullOrEmpty(Text) && !IsKeyboardFocused && !string.IsNullOrEmpty(Watermark);
            if (show && _adorner == null)
            {
                _adorner = new WatermarkAdorner(this);
                layer.Add(_adorner);
            }
            else if (!show && _adorner != null)
            {
                layer.Remove(_adorner);
                _adorner = null;
            }

            // Redraws an adorner that stays visible, so a new Watermark value appears without
            // removing and re-adding it.
            _adorner?.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly WatermarkTextBox _box;

            public WatermarkAdorner(WatermarkTextBox box)
                : base(box)
            {
                _box = box;
                // Clicks pass through the watermark to the text box underneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var text = new FormattedText(_box.Watermark, System.Globalization.CultureInfo.CurrentUICulture, _box.FlowDirection,
                    new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch), _box.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // The text sits 2 pixels inside the left padding and border, and is centred
                // vertically; with Padding.Left 4, a border of 1 and a box 30 high, 16-high text
                // is drawn at (7, 7).
                var origin = new Point(_box.Padding.Left + _box.BorderThickness.Left + 2, (_box.ActualHeight - text.Height) / 2);
                drawingContext.DrawText(text, origin);
            }
        }
    }
}
