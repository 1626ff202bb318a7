/*
 * Shows a preview image fitted inside OverlayCanvas and draws a crop rectangle over it, with
 * dimmed bands around the crop, a border, eight resize handles and a move area. Changes to the
 * preview source, pixel size, ratio mode or canvas size reset or rescale CropRect. Each CropRect
 * change rebuilds or re-lays the canvas children through OnCropRectChanged. Thumb drags produce a
 * candidate rect that ClampAndApplyAspect fits to the target ratio, the minimum size and the
 * displayed image before writing it back to CropRect. Every step reads _imageDisplayRect, so
 * UpdateImageDisplayRect has to run first, and aspect-locked drags anchor on _dragStartRect, which
 * is captured when a drag starts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.View.Controls
{
    /// <summary>
    /// 截图裁剪预览控件（叠加层显示截图 + 可拖拽裁剪框）
    /// </summary>
    public partial class ImageCropOverlayControl : UserControl
    {
        /// <summary>
        /// 预览图片源
        /// </summary>
        public static readonly DependencyProperty PreviewSourceProperty =
            DependencyProperty.Register(nameof(PreviewSource), typeof(ImageSource), typeof(ImageCropOverlayControl));

        /// <summary>
        /// 裁剪区域（叠加层坐标）
        /// </summary>
        public static readonly DependencyProperty CropRectProperty =
            DependencyProperty.Register(nameof(CropRect), typeof(Rect), typeof(ImageCropOverlayControl),
                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCropRectChanged));

        /// <summary>
        /// 裁剪比例模式
        /// </summary>
        public static readonly DependencyProperty CropRatioModeProperty =
            DependencyProperty.Register(nameof(CropRatioMode), typeof(ImageCropRatioMode), typeof(ImageCropOverlayControl),
                new PropertyMetadata(ImageCropRatioMode.Free, OnCropRatioModeChanged));

        /// <summary>
        /// 原图像素尺寸（用于比例计算）
        /// </summary>
        public static readonly DependencyProperty ImagePixelSizeProperty =
            DependencyProperty.Register(nameof(ImagePixelSize), typeof(Size), typeof(ImageCropOverlayControl),
                new PropertyMetadata(Size.Empty));

        /// <summary>
        /// Thumb sizes in DIPs. Corners are 6-unit circles. Edge bars are 4 units thick, and their
        /// length comes from GetThumbSize: the crop side minus 12, clamped between 8 and 50.
        /// </summary>
        private const double CornerThumbDiameter = 6;
        private const double EdgeThumbShort = 4;
        private const double EdgeThumbLong = 50;
        private const double EdgeThumbMinLong = 8;
        private const double EdgeThumbCornerClearance = 12;
        /// <summary>
        /// 截取框边线宽度（DIP）
        /// </summary>
        private const double CropBorderThickness = 2;
        /// <summary>
        /// Smallest crop produced by EnforceMinCropSize. The aspect clamps lower this to the
        /// displayed image size when the image is drawn smaller than 32.
        /// </summary>
        private const double MinCropWidth = 32;
        private const double MinCropHeight = 32;

        /// <summary>
        /// Created once and frozen, so every instance of the control shares the same brushes, and
        /// none can be modified afterwards.
        /// </summary>
        private static readonly Brush CropBorderBrush = CreateFrozenBrush(Color.FromRgb(4, 107, 252));
        private static readonly Brush CropThumbBrush = CreateFrozenBrush(Colors.White);
        private static readonly Brush CropDimBrush = CreateFrozenBrush(Color.FromArgb(120, 0, 0, 0));

        /// <summary>
        /// Static initialisers run in textual order. These templates read CropThumbBrush, so they
        /// must stay declared after the brush fields, or the brush would still be null when the
        /// templates are built.
        /// </summary>
        private static readonly ControlTemplate CropCornerThumbTemplate = CreateCornerThumbTemplate();
        private static readonly ControlTemplate CropEdgeThumbTemplate = CreateEdgeThumbTemplate();
        private static readonly ControlTemplate CropMoveThumbTemplate = CreateMoveThumbTemplate();

        /// <summary>
        /// Where the preview image is drawn inside OverlayCanvas, in canvas coordinates. It is
        /// Rect.Empty when the canvas has no size or there is no source. Dim bands, clamps and
        /// resets all read it.
        /// </summary>
        private Rect _imageDisplayRect;
        /// <summary>
        /// Top, left, right and bottom bands around the crop, in that index order. They are
        /// recreated on each BuildOverlay, and UpdateOverlayLayout addresses them by index.
        /// </summary>
        private readonly Rectangle[] _dimRects = new Rectangle[4];
        /// <summary>
        /// A single instance kept for the lifetime of the control and re-added to the canvas after
        /// each Children.Clear in BuildOverlay.
        /// </summary>
        private readonly Rectangle _cropRectShape = new() { Fill = Brushes.Transparent };
        /// <summary>
        /// The eight resize thumbs of the current build. The list is cleared together with the
        /// canvas, so layout never touches thumbs that are no longer children.
        /// </summary>
        private readonly List<Thumb> _resizeThumbs = [];
        private Thumb? _moveThumb;
        /// <summary>
        /// False until BuildOverlay has added all children. UpdateOverlayLayout returns early while
        /// it is false, and OnCropRectChanged uses it to choose between rebuilding and re-laying.
        /// </summary>
        private bool _overlayBuilt;
        /// <summary>
        /// CropRect as it was when the current drag began, and Rect.Empty between drags. The
        /// aspect-locked branches anchor on this rect rather than on the rect that changes with
        /// each delta.
        /// </summary>
        private Rect _dragStartRect;

        public ImageCropOverlayControl()
        {
            InitializeComponent();
            _cropRectShape.StrokeThickness = CropBorderThickness;
            _cropRectShape.Stroke = CropBorderBrush;
            _cropRectShape.SnapsToDevicePixels = true;
            // By Loaded the canvas normally has an actual size. Earlier resets return without
            // effect while the display rect is empty.
            Loaded += (_, _) => ResetCropRect();
        }

        private static SolidColorBrush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The ellipse is fixed at 6x6 in the template itself, regardless of the Width and Height
        /// set on the Thumb.
        /// </summary>
        private static ControlTemplate CreateCornerThumbTemplate()
        {
            var dec = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
            dec.SetValue(WidthProperty, CornerThumbDiameter);
            dec.SetValue(HeightProperty, CornerThumbDiameter);
            dec.SetValue(System.Windows.Shapes.Shape.FillProperty, CropThumbBrush);
            var template = new ControlTemplate(typeof(Thumb)) { VisualTree = dec };
            template.Seal();
            return template;
        }

        /// <summary>
        /// The Border follows the Thumb's Width and Height through template bindings, so
        /// LayoutResizeThumb can change the bar length on every layout pass.
        /// </summary>
        private static ControlTemplate CreateEdgeThumbTemplate()
        {
            var dec = new FrameworkElementFactory(typeof(Border));
            dec.SetValue(Border.BackgroundProperty, CropThumbBrush);
            dec.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            dec.SetValue(FrameworkElement.WidthProperty, new System.Windows.TemplateBindingExtension(WidthProperty));
            dec.SetValue(FrameworkElement.HeightProperty, new System.Windows.TemplateBindingExtension(HeightProperty));
            var template = new ControlTemplate(typeof(Thumb)) { VisualTree = dec };
            template.Seal();
            return template;
        }

        /// <summary>
        /// A Transparent background, unlike a null one, is hit-testable. Pressing anywhere inside
        /// this border therefore starts a drag of the move thumb.
        /// </summary>
        private static ControlTemplate CreateMoveThumbTemplate()
        {
            var dec = new FrameworkElementFactory(typeof(Border));
            dec.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            dec.SetValue(FrameworkElement.WidthProperty, new System.Windows.TemplateBindingExtension(WidthProperty));
            dec.SetValue(FrameworkElement.HeightProperty, new System.Windows.TemplateBindingExtension(HeightProperty));
            var template = new ControlTemplate(typeof(Thumb)) { VisualTree = dec };
            template.Seal();
            return template;
        }

        public ImageSource? PreviewSource
        {
            get => (ImageSource?)GetValue(PreviewSourceProperty);
            set => SetValue(PreviewSourceProperty, value);
        }

        /// <summary>
        /// Expressed in OverlayCanvas coordinates, not image pixels. It binds two-way by default,
        /// so drag results are pushed to a bound source. It stays Rect.Empty until the first
        /// successful reset.
        /// </summary>
        public Rect CropRect
        {
            get => (Rect)GetValue(CropRectProperty);
            set => SetValue(CropRectProperty, value);
        }

        public ImageCropRatioMode CropRatioMode
        {
            get => (ImageCropRatioMode)GetValue(CropRatioModeProperty);
            set => SetValue(CropRatioModeProperty, value);
        }

        /// <summary>
        /// Read only by ResolveTargetAspectRatio, and only in Free mode. Changing it also queues a
        /// reset in OnPropertyChanged.
        /// </summary>
        public Size ImagePixelSize
        {
            get => (Size)GetValue(ImagePixelSizeProperty);
            set => SetValue(ImagePixelSizeProperty, value);
        }

        /// <summary>
        /// 图片在叠加层中的显示区域（相对于控件左上角）
        /// </summary>
        public Rect ImageDisplayRect => _imageDisplayRect;

        /// <summary>
        /// Fires for every CropRect change: drags, resets, canvas rescaling and external bindings.
        /// If the rect has no positive size, BuildOverlay leaves the canvas empty, and the next
        /// change tries to build again.
        /// </summary>
        private static void OnCropRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ImageCropOverlayControl control)
            {
                if (control._overlayBuilt)
                    control.UpdateOverlayLayout();
                else
                    control.BuildOverlay();
            }
        }

        /// <summary>
        /// A new source or pixel size queues ResetCropRect on the dispatcher instead of running it
        /// inline, so the reset runs after the current property change has completed. Changing both
        /// properties queues two resets.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PreviewSourceProperty || e.Property == ImagePixelSizeProperty)
            {
                Dispatcher.BeginInvoke(new Action(ResetCropRect));
            }
        }

        /// <summary>
        /// Resets synchronously. Any crop the user made is replaced by the largest centred rect for
        /// the new ratio.
        /// </summary>
        private static void OnCropRatioModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ImageCropOverlayControl control)
                control.ResetCropRect();
        }

        /// <summary>
        /// Keeps the crop on the same part of the image when the canvas resizes. Its offset from
        /// the old display rect and its size are scaled by the width and height ratios. Example:
        /// old display (0,0,400,300), new display (0,0,800,600), crop (100,50,200,100) becomes
        /// (200,100,400,200). When the old rect was empty, as on first sizing, scaling is skipped.
        /// </summary>
        private void OverlayCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var oldDisplayRect = _imageDisplayRect;
            UpdateImageDisplayRect();
            if (!CropRect.IsEmpty && oldDisplayRect.Width > 0 && oldDisplayRect.Height > 0
                && _imageDisplayRect.Width > 0 && _imageDisplayRect.Height > 0 && oldDisplayRect != _imageDisplayRect)
            {
                double sx = _imageDisplayRect.Width / oldDisplayRect.Width;
                double sy = _imageDisplayRect.Height / oldDisplayRect.Height;
                var crop = CropRect;
                CropRect = new Rect(
                    _imageDisplayRect.X + (crop.X - oldDisplayRect.X) * sx,
                    _imageDisplayRect.Y + (crop.Y - oldDisplayRect.Y) * sy,
                    crop.Width * sx,
                    crop.Height * sy);
            }
            // With no crop yet, a reset creates one. Otherwise the children follow the current
            // rect. When CropRect was rescaled above, OnCropRectChanged has already laid it out
            // once.
            if (CropRect.IsEmpty)
                ResetCropRect();
            else if (_overlayBuilt)
                UpdateOverlayLayout();
            else
                BuildOverlay();
        }

        /// <summary>
        /// 重置裁剪框为图片中央最大矩形（按当前比例模式）
        /// </summary>
        public void ResetCropRect()
        {
            // Recomputes the display rect first, because the size calculation below depends on it.
            // With no source or no canvas size, CropRect is left unchanged.
            UpdateImageDisplayRect();
            if (_imageDisplayRect.Width <= 0 || _imageDisplayRect.Height <= 0)
                return;

            // Assigning CropRect fires OnCropRectChanged, which may already build or lay out the
            // overlay. BuildOverlay then replaces all children with a fresh set for the new rect.
            CropRect = CalculateMaxCropRectInImage();
            BuildOverlay();
        }

        private Rect CalculateMaxCropRectInImage()
        {
            var displayRect = _imageDisplayRect;
            if (displayRect.Width <= 0 || displayRect.Height <= 0)
                return Rect.Empty;

            double? targetAspect = ResolveTargetAspectRatio();

            double cropWidth;
            double cropHeight;

            // With a positive ratio, the crop fills the full display height when the image is
            // wider than the target, and the full width otherwise. Example: a 800x450 display
            // (ratio about 1.78) with target 1.0 gives a 450x450 crop with x offset (800-450)/2 =
            // 175.
            if (targetAspect is > 0)
            {
                double imageAspect = displayRect.Width / displayRect.Height;
                if (imageAspect > targetAspect.Value)
                {
                    cropHeight = displayRect.Height;
                    cropWidth = cropHeight * targetAspect.Value;
                }
                else
                {
                    cropWidth = displayRect.Width;
                    cropHeight = cropWidth / targetAspect.Value;
                }
            }
            else
            {
                // With no ratio, the crop covers the whole displayed image.
                cropWidth = displayRect.Width;
                cropHeight = displayRect.Height;
            }

            // Centres the crop within the display rect on both axes.
            return new Rect(
                displayRect.X + (displayRect.Width - cropWidth) / 2,
                displayRect.Y + (displayRect.Height - cropHeight) / 2,
                cropWidth,
                cropHeight);
        }

        /// <summary>
        /// 自由裁剪时以原图像素宽高比为目标；等比例模式用固定比例
        /// </summary>
        private double? ResolveTargetAspectRatio()
        {
            // Order matters. A ratio returned by the mode's GetAspectRatio wins. Any other
            // non-Free mode gets null, meaning free-form. Free mode falls back to the image's
            // pixel ratio, so with a known pixel size both resets and drags keep that ratio in
            // Free mode.
            double? fixedAspect = CropRatioMode.GetAspectRatio();
            if (fixedAspect.HasValue)
                return fixedAspect;

            if (CropRatioMode != ImageCropRatioMode.Free)
                return null;

            // Both sides must be positive; otherwise there is no ratio and the crop is
            // unconstrained.
            if (ImagePixelSize.Width > 0 && ImagePixelSize.Height > 0)
                return ImagePixelSize.Width / ImagePixelSize.Height;

            return null;
        }

        private void UpdateImageDisplayRect()
        {
            // Fits the image uniformly inside the canvas and centres it. Example: a 600x400 canvas
            // with a 1200x600 image gives scale min(0.5, 0.667) = 0.5, a 600x300 display, and
            // position (0,50).
            double overlayWidth = OverlayCanvas.ActualWidth;
            double overlayHeight = OverlayCanvas.ActualHeight;
            if (overlayWidth <= 0 || overlayHeight <= 0 || PreviewSource == null)
            {
                _imageDisplayRect = Rect.Empty;
                return;
            }

            double imageWidth = PreviewSource.Width;
            double imageHeight = PreviewSource.Height;
            // An image with no size is treated as filling the whole canvas.
            if (imageWidth <= 0 || imageHeight <= 0)
            {
                _imageDisplayRect = new Rect(0, 0, overlayWidth, overlayHeight);
                return;
            }

            double scale = Math.Min(overlayWidth / imageWidth, overlayHeight / imageHeight);
            double dw = imageWidth * scale;
            double dh = imageHeight * scale;
            _imageDisplayRect = new Rect((overlayWidth - dw) / 2, (overlayHeight - dh) / 2, dw, dh);
        }

        private void BuildOverlay()
        {
            // Starts from an empty canvas each time, so no children from an earlier build remain.
            // On the early return below, the canvas stays empty and _overlayBuilt stays false.
            OverlayCanvas.Children.Clear();
            _resizeThumbs.Clear();
            _moveThumb = null;
            _overlayBuilt = false;

            if (CropRect.Width <= 0 || CropRect.Height <= 0 || _imageDisplayRect.Width <= 0)
                return;

            // New Rectangle instances replace the array entries, and they are added before the
            // border, so the border draws above them.
            for (int i = 0; i < _dimRects.Length; i++)
            {
                _dimRects[i] = new Rectangle { Fill = CropDimBrush };
                OverlayCanvas.Children.Add(_dimRects[i]);
            }

            _cropRectShape.Stroke = CropBorderBrush;
            _cropRectShape.StrokeThickness = CropBorderThickness;
            OverlayCanvas.Children.Add(_cropRectShape);

            // The tag strings set here are what every switch in this class matches on, from cursor
            // choice to the clamp logic.
            AddResizeThumb("NW");
            AddResizeThumb("NE");
            AddResizeThumb("SW");
            AddResizeThumb("SE");
            AddResizeThumb("N");
            AddResizeThumb("S");
            AddResizeThumb("W");
            AddResizeThumb("E");

            // The move thumb has ZIndex 0 but is added after the dims and the border, so it sits
            // above them. The resize thumbs, at ZIndex 1, stay above the move area where they
            // overlap.
            _moveThumb = CreateThumb("MOVE", Cursors.SizeAll, isMoveArea: true);
            Canvas.SetZIndex(_moveThumb, 0);
            OverlayCanvas.Children.Add(_moveThumb);

            _overlayBuilt = true;
            // Layout runs only after the flag is set, because UpdateOverlayLayout returns early
            // while it is false.
            UpdateOverlayLayout();
        }

        private void UpdateOverlayLayout()
        {
            if (!_overlayBuilt || CropRect.Width <= 0 || CropRect.Height <= 0)
                return;

            double ow = OverlayCanvas.ActualWidth;
            double oh = OverlayCanvas.ActualHeight;

            // Bands are computed from the rounded crop. The top and bottom bands span the full
            // canvas width, while the left and right bands cover only the crop's rows. Each band
            // is then clipped to the display rect, so margins outside the image are not dimmed.
            var cropRectShape = GetLayoutCropRect();
            LayoutDimRectOnImage(_dimRects[0], new Rect(0, 0, ow, cropRectShape.Top));
            LayoutDimRectOnImage(_dimRects[1], new Rect(0, cropRectShape.Top, cropRectShape.Left, cropRectShape.Height));
            LayoutDimRectOnImage(_dimRects[2], new Rect(cropRectShape.Right, cropRectShape.Top, ow - cropRectShape.Right, cropRectShape.Height));
            LayoutDimRectOnImage(_dimRects[3], new Rect(0, cropRectShape.Bottom, ow, oh - cropRectShape.Bottom));

            // Uses the rounded rect shrunk by half the border thickness, as GetCropBorderShapeRect
            // computes.
            var borderRect = GetCropBorderShapeRect(cropRectShape);
            Canvas.SetLeft(_cropRectShape, borderRect.Left);
            Canvas.SetTop(_cropRectShape, borderRect.Top);
            _cropRectShape.Width = borderRect.Width;
            _cropRectShape.Height = borderRect.Height;

            foreach (var thumb in _resizeThumbs)
            {
                if (thumb.Tag is not string tag) continue;
                LayoutResizeThumb(thumb, tag);
            }

            // The move area is inset from the crop on every side. With the current constants, both
            // insets come out as max(3, 4/2) = 3, and the area never shrinks below 20x20. Example:
            // a 200x100 crop gives a 194x94 move area at (left+3, top+3).
            if (_moveThumb != null)
            {
                double cornerH = GetThumbSize("N").height;
                double cornerW = GetThumbSize("W").width;
                double hInset = Math.Max(3, cornerW / 2);
                double vInset = Math.Max(3, cornerH / 2);
                _moveThumb.Width = Math.Max(20, cropRectShape.Width - hInset * 2);
                _moveThumb.Height = Math.Max(20, cropRectShape.Height - vInset * 2);
                Canvas.SetLeft(_moveThumb, cropRectShape.Left + hInset);
                Canvas.SetTop(_moveThumb, cropRectShape.Top + vInset);
            }
        }

        /// <summary>
        /// Rounds each edge rather than the width and height, so the dims, border and edge thumbs
        /// share the same edge values. Example: (10.4, 20.6, 50.3, 30) has edges 10, 21, 60.7→61
        /// and 50.6→51, giving (10, 21, 51, 30).
        /// </summary>
        private Rect GetLayoutCropRect()
        {
            double left = SnapToPixel(CropRect.Left);
            double top = SnapToPixel(CropRect.Top);
            double right = SnapToPixel(CropRect.Right);
            double bottom = SnapToPixel(CropRect.Bottom);
            return new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
        }

        /// <summary>
        /// 边框形状向内收缩半线宽，使描边落在裁剪矩形内侧。
        /// </summary>
        private static Rect GetCropBorderShapeRect(Rect crop)
        {
            // Example: crop (10,21,51,30) becomes shape (11,22,49,28). Width and height never go
            // below zero for very small crops.
            double half = CropBorderThickness / 2;
            return new Rect(
                crop.Left + half,
                crop.Top + half,
                Math.Max(0, crop.Width - CropBorderThickness),
                Math.Max(0, crop.Height - CropBorderThickness));
        }

        /// <summary>
        /// Midpoints round away from zero, so 10.5 becomes 11 rather than the banker's-rounding
        /// result of 10.
        /// </summary>
        private static double SnapToPixel(double value) =>
            Math.Round(value, MidpointRounding.AwayFromZero);

        private void LayoutResizeThumb(Thumb thumb, string tag)
        {
            // Edge bars sit inside the crop, flush against their edge and centred along it, and
            // they use the rounded rect. Corner circles are centred on the unrounded CropRect
            // corner, so part of each circle lies outside the crop.
            var size = GetThumbSize(tag);
            thumb.Width = size.width;
            thumb.Height = size.height;

            if (IsEdgeThumb(tag))
            {
                var crop = GetLayoutCropRect();
                switch (tag)
                {
                    case "N":
                        Canvas.SetLeft(thumb, crop.Left + (crop.Width - size.width) / 2);
                        Canvas.SetTop(thumb, crop.Top);
                        break;
                    case "S":
                        Canvas.SetLeft(thumb, crop.Left + (crop.Width - size.width) / 2);
                        Canvas.SetTop(thumb, crop.Top + crop.Height - size.height);
                        break;
                    case "W":
                        Canvas.SetLeft(thumb, crop.Left);
                        Canvas.SetTop(thumb, crop.Top + (crop.Height - size.height) / 2);
                        break;
                    case "E":
                        Canvas.SetLeft(thumb, crop.Left + crop.Width - size.width);
                        Canvas.SetTop(thumb, crop.Top + (crop.Height - size.height) / 2);
                        break;
                }
                // Centred offsets can be fractional, for example (51-28)/2 = 11.5, so position and
                // size are rounded after placement.
                SnapThumbToPixel(thumb);
            }
            else
            {
                var (centerX, centerY) = GetThumbCenter(tag);
                Canvas.SetLeft(thumb, SnapToPixel(centerX - size.width / 2));
                Canvas.SetTop(thumb, SnapToPixel(centerY - size.height / 2));
            }
        }

        private static void SnapThumbToPixel(Thumb thumb)
        {
            Canvas.SetLeft(thumb, SnapToPixel(Canvas.GetLeft(thumb)));
            Canvas.SetTop(thumb, SnapToPixel(Canvas.GetTop(thumb)));
            thumb.Width = SnapToPixel(thumb.Width);
            thumb.Height = SnapToPixel(thumb.Height);
        }

        private (double width, double height) GetThumbSize(string tag)
        {
            // Example: a crop 200 wide gives a 50-long bar, 40 gives 28, and 16 gives 8. The
            // calculation reads the unrounded CropRect.
            if (tag is "N" or "S")
            {
                double len = Math.Min(EdgeThumbLong, Math.Max(EdgeThumbMinLong, CropRect.Width - EdgeThumbCornerClearance));
                return (len, EdgeThumbShort);
            }
            if (tag is "W" or "E")
            {
                double len = Math.Min(EdgeThumbLong, Math.Max(EdgeThumbMinLong, CropRect.Height - EdgeThumbCornerClearance));
                return (EdgeThumbShort, len);
            }
            // Corner tags and any other tag, "MOVE" included, get the 6x6 size.
            return (CornerThumbDiameter, CornerThumbDiameter);
        }

        private static bool IsCornerThumb(string tag) =>
            tag is "NW" or "NE" or "SW" or "SE";

        private static bool IsEdgeThumb(string tag) =>
            tag is "N" or "S" or "W" or "E";

        private static void LayoutDimRect(Rectangle rect, double x, double y, double w, double h)
        {
            // A zero size hides the band without moving it, so a band whose area collapses simply
            // disappears.
            if (w <= 0 || h <= 0)
            {
                rect.Width = 0;
                rect.Height = 0;
                return;
            }
            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
            rect.Width = w;
            rect.Height = h;
        }

        private void LayoutDimRectOnImage(Rectangle rect, Rect band)
        {
            if (band.Width <= 0 || band.Height <= 0 || _imageDisplayRect.Width <= 0 || _imageDisplayRect.Height <= 0)
            {
                rect.Width = 0;
                rect.Height = 0;
                return;
            }

            // Only the part of the band that overlaps the displayed image is dimmed. An empty or
            // degenerate intersection hides the band.
            var clipped = Rect.Intersect(band, _imageDisplayRect);
            if (clipped.IsEmpty || clipped.Width <= 0 || clipped.Height <= 0)
            {
                rect.Width = 0;
                rect.Height = 0;
                return;
            }

            LayoutDimRect(rect, clipped.X, clipped.Y, clipped.Width, clipped.Height);
        }

        private (double x, double y) GetThumbCenter(string tag)
        {
            // An unrecognised tag maps to the top-left corner.
            return tag switch
            {
                "NW" => (CropRect.Left, CropRect.Top),
                "NE" => (CropRect.Right, CropRect.Top),
                "SW" => (CropRect.Left, CropRect.Bottom),
                "SE" => (CropRect.Right, CropRect.Bottom),
                "N" => (CropRect.Left + CropRect.Width / 2, CropRect.Top),
                "S" => (CropRect.Left + CropRect.Width / 2, CropRect.Bottom),
                "W" => (CropRect.Left, CropRect.Top + CropRect.Height / 2),
                "E" => (CropRect.Right, CropRect.Top + CropRect.Height / 2),
                _ => (CropRect.Left, CropRect.Top)
            };
        }

        private void AddResizeThumb(string tag)
        {
            var thumb = CreateThumb(tag, GetCursorForTag(tag));
            // ZIndex 1 keeps every resize handle above the move area, which uses ZIndex 0.
            Canvas.SetZIndex(thumb, 1);
            OverlayCanvas.Children.Add(thumb);
            _resizeThumbs.Add(thumb);
        }

        private Thumb CreateThumb(string tag, Cursor cursor, bool isMoveArea = false)
        {
            // OverridesDefaultStyle keeps theme styles from applying, so the template assigned
            // below alone defines the thumb's visuals.
            var thumb = new Thumb
            {
                Tag = tag,
                Cursor = cursor,
                OverridesDefaultStyle = true,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FocusVisualStyle = null
            };

            if (isMoveArea)
            {
                thumb.Template = CropMoveThumbTemplate;
                // The move thumb starts at the 6x6 size from GetThumbSize. UpdateOverlayLayout
                // then sizes it to the crop interior.
                var (width, height) = GetThumbSize(tag);
                thumb.Width = width;
                thumb.Height = height;
            }
            else if (IsCornerThumb(tag))
            {
                thumb.Template = CropCornerThumbTemplate;
                thumb.Width = CornerThumbDiameter;
                thumb.Height = CornerThumbDiameter;
            }
            else
            {
                thumb.Template = CropEdgeThumbTemplate;
                var (width, height) = GetThumbSize(tag);
                thumb.Width = width;
                thumb.Height = height;
                // The edge bar is drawn without anti-aliasing and snapped to device pixels.
                RenderOptions.SetEdgeMode(thumb, EdgeMode.Aliased);
                thumb.SnapsToDevicePixels = true;
            }

            // DragStarted records the rect that the aspect-locked math anchors to throughout the
            // drag. DragCompleted clears it, so ClampAndApplyAspect skips its locked branch
            // outside a drag.
            thumb.DragStarted += (_, _) => _dragStartRect = CropRect;
            thumb.DragCompleted += (_, _) => _dragStartRect = Rect.Empty;
            thumb.DragDelta += Thumb_DragDelta;
            return thumb;
        }

        private static Cursor GetCursorForTag(string tag) => tag switch
        {
            "NW" or "SE" => Cursors.SizeNWSE,
            "NE" or "SW" => Cursors.SizeNESW,
            "N" or "S" => Cursors.SizeNS,
            "E" or "W" => Cursors.SizeWE,
            _ => Cursors.SizeAll
        };

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (sender is not Thumb thumb || thumb.Tag is not string tag) return;

            // Applies the delta to the current CropRect. Resize tags move only the edges their
            // name contains, and the opposite corner or edge stays where it is. Rect(Point, Point)
            // orders its two points, so a corner dragged past the opposite edge yields a flipped
            // rect rather than a negative size.
            var rect = CropRect;
            switch (tag)
            {
                case "MOVE":
                    rect.Offset(e.HorizontalChange, e.VerticalChange);
                    break;
                case "NW":
                    rect = new Rect(new Point(rect.Left + e.HorizontalChange, rect.Top + e.VerticalChange),
                        rect.BottomRight);
                    break;
                case "NE":
                    rect = new Rect(new Point(rect.Left, rect.Top + e.VerticalChange),
                        new Point(rect.Right + e.HorizontalChange, rect.Bottom));
                    break;
                case "SW":
                    rect = new Rect(new Point(rect.Left + e.HorizontalChange, rect.Top),
                        new Point(rect.Right, rect.Bottom + e.VerticalChange));
                    break;
                case "SE":
                    rect = new Rect(rect.TopLeft,
                        new Point(rect.Right + e.HorizontalChange, rect.Bottom + e.VerticalChange));
                    break;
                case "N":
                    rect = new Rect(new Point(rect.Left, rect.Top + e.VerticalChange),
                        rect.BottomRight);
                    break;
                case "S":
                    rect = new Rect(rect.TopLeft, new Point(rect.Right, rect.Bottom + e.VerticalChange));
                    break;
                case "W":
                    rect = new Rect(new Point(rect.Left + e.HorizontalChange, rect.Top),
                        rect.BottomRight);
                    break;
                case "E":
                    rect = new Rect(rect.TopLeft, new Point(rect.Right + e.HorizontalChange, rect.Bottom));
                    break;
            }

            // Writing CropRect fires OnCropRectChanged, which re-lays all handles for the clamped
            // rect.
            CropRect = ClampAndApplyAspect(rect, tag);
        }

        private Rect ClampAndApplyAspect(Rect rect, string tag)
        {
            // With a positive ratio and an active drag, corner and edge tags go through ratio fit,
            // minimum size, image clamp and minimum size again, in that order. MOVE, and any case
            // without a ratio, takes the free path below.
            NormalizeInvertedSize(ref rect);

            double? aspectRatio = ResolveTargetAspectRatio();
            if (aspectRatio is > 0 && !_dragStartRect.IsEmpty)
            {
                if (IsCornerThumb(tag))
                {
                    rect = ApplyFixedAspectCorner(rect, tag, aspectRatio.Value, _dragStartRect);
                    rect = EnforceMinCropSize(rect, tag);
                    rect = ClampCornerToImage(rect, tag, aspectRatio.Value, _dragStartRect);
                    return EnforceMinCropSize(rect, tag);
                }

                if (IsEdgeThumb(tag))
                {
                    rect = ApplyFixedAspectEdge(rect, tag, aspectRatio.Value, _dragStartRect);
                    rect = EnforceMinCropSize(rect, tag);
                    rect = ClampEdgeToImage(rect, tag, aspectRatio.Value, _dragStartRect);
                    return EnforceMinCropSize(rect, tag);
                }
            }

            // Free path: enforce the minimum size first, then keep the rect inside the displayed
            // image.
            rect = EnforceMinCropSize(rect, tag);

            if (tag == "MOVE")
            {
                // A move keeps the size and shifts the position. Example: display (0,0,800,600)
                // and a moved rect (780,10,100,50) end at X = 700.
                if (rect.Left < _imageDisplayRect.Left) rect.X = _imageDisplayRect.Left;
                if (rect.Top < _imageDisplayRect.Top) rect.Y = _imageDisplayRect.Top;
                if (rect.Right > _imageDisplayRect.Right) rect.X = _imageDisplayRect.Right - rect.Width;
                if (rect.Bottom > _imageDisplayRect.Bottom) rect.Y = _imageDisplayRect.Bottom - rect.Height;
            }
            else
            {
                // A resize trims only the side that crossed the image edge and leaves the other
                // side in place.
                if (rect.Left < _imageDisplayRect.Left)
                {
                    rect.Width -= (_imageDisplayRect.Left - rect.Left);
                    rect.X = _imageDisplayRect.Left;
                }
                if (rect.Top < _imageDisplayRect.Top)
                {
                    rect.Height -= (_imageDisplayRect.Top - rect.Top);
                    rect.Y = _imageDisplayRect.Top;
                }
                if (rect.Right > _imageDisplayRect.Right)
                    rect.Width = _imageDisplayRect.Right - rect.Left;
                if (rect.Bottom > _imageDisplayRect.Bottom)
                    rect.Height = _imageDisplayRect.Bottom - rect.Top;
            }

            // A final cap keeps the rect no larger than the displayed image on either axis.
            rect.Width = Math.Min(rect.Width, _imageDisplayRect.Width);
            rect.Height = Math.Min(rect.Height, _imageDisplayRect.Height);
            return rect;
        }

        private static void NormalizeInvertedSize(ref Rect rect)
        {
            if (rect.Width < 0)
            {
                rect.X += rect.Width;
                rect.Width = -rect.Width;
            }

            if (rect.Height < 0)
            {
                rect.Y += rect.Height;
                rect.Height = -rect.Height;
            }
        }

        /// <summary>
        /// 最小宽高切图区；以对侧固定边为锚，避免拖宽/拖高时裁剪框整体移位
        /// </summary>
        private static Rect EnforceMinCropSize(Rect rect, string tag)
        {
            // Normalises first, so the anchored edges read below are the true right and bottom.
            NormalizeInvertedSize(ref rect);

            // A move keeps the top-left corner and grows to the right and down.
            if (tag == "MOVE")
            {
                if (rect.Width < MinCropWidth)
                    rect.Width = MinCropWidth;
                if (rect.Height < MinCropHeight)
                    rect.Height = MinCropHeight;
                return rect;
            }

            // These are captured before any change, so each axis anchors on the side opposite the
            // dragged one. Example for NW: (90,50,20,100) has right 110, so it becomes X 78 with
            // width 32.
            double fixedRight = rect.Right;
            double fixedBottom = rect.Bottom;
            double fixedLeft = rect.Left;
            double fixedTop = rect.Top;

            switch (tag)
            {
                case "NW":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedRight - MinCropWidth;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedBottom - MinCropHeight;
                        rect.Height = MinCropHeight;
                    }
                    break;
                case "NE":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedLeft;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedBottom - MinCropHeight;
                        rect.Height = MinCropHeight;
                    }
                    break;
                case "SW":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedRight - MinCropWidth;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedTop;
                        rect.Height = MinCropHeight;
                    }
                    break;
                case "SE":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedLeft;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedTop;
                        rect.Height = MinCropHeight;
                    }
                    break;
                // Edge tags anchor the dragged axis on the opposite edge and grow the cross axis
                // about its centre. Example for N: width 20 at X 100 has centre 110, so it becomes
                // X 94 with width 32.
                case "N":
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedBottom - MinCropHeight;
                        rect.Height = MinCropHeight;
                    }
                    if (rect.Width < MinCropWidth)
                    {
                        double centerX = (fixedLeft + fixedRight) / 2;
                        rect.Width = MinCropWidth;
                        rect.X = centerX - MinCropWidth / 2;
                    }
                    break;
                case "S":
                    if (rect.Height < MinCropHeight)
                    {
                        rect.Y = fixedTop;
                        rect.Height = MinCropHeight;
                    }
                    if (rect.Width < MinCropWidth)
                    {
                        double centerX = (fixedLeft + fixedRight) / 2;
                        rect.Width = MinCropWidth;
                        rect.X = centerX - MinCropWidth / 2;
                    }
                    break;
                case "W":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedRight - MinCropWidth;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        double centerY = (fixedTop + fixedBottom) / 2;
                        rect.Height = MinCropHeight;
                        rect.Y = centerY - MinCropHeight / 2;
                    }
                    break;
                case "E":
                    if (rect.Width < MinCropWidth)
                    {
                        rect.X = fixedLeft;
                        rect.Width = MinCropWidth;
                    }
                    if (rect.Height < MinCropHeight)
                    {
                        double centerY = (fixedTop + fixedBottom) / 2;
                        rect.Height = MinCropHeight;
                        rect.Y = centerY - MinCropHeight / 2;
                    }
                    break;
            }

            return rect;
        }

        private static Point GetFixedCornerAnchor(string tag, Rect anchorRect)
        {
            // Returns the start-rect corner opposite the dragged one. This corner stays fixed for
            // the whole drag. Unknown tags get the top-left corner.
            return tag switch
            {
                "SE" => new Point(anchorRect.Left, anchorRect.Top),
                "NW" => new Point(anchorRect.Right, anchorRect.Bottom),
                "NE" => new Point(anchorRect.Left, anchorRect.Bottom),
                "SW" => new Point(anchorRect.Right, anchorRect.Top),
                _ => new Point(anchorRect.Left, anchorRect.Top)
            };
        }

        private static Rect BuildRectFromFixedAnchor(string tag, Point anchor, double width, double height)
        {
            // Extends the rect from the anchor toward the dragged corner. Example: NW with anchor
            // (300,200), width 100 and height 50 gives (200,150,100,50).
            return tag switch
            {
                "SE" => new Rect(anchor.X, anchor.Y, width, height),
                "NW" => new Rect(anchor.X - width, anchor.Y - height, width, height),
                "NE" => new Rect(anchor.X, anchor.Y - height, width, height),
                "SW" => new Rect(anchor.X - width, anchor.Y, width, height),
                _ => new Rect(anchor.X, anchor.Y, width, height)
            };
        }

        /// <summary>
        /// 边角拖拽：以固定对角为锚，在拖动角点范围内取目标比例的最大矩形（保比且尽量多包含拖动角点）
        /// </summary>
        private static Rect ApplyFixedAspectCorner(Rect draggedRect, string tag, double aspect, Rect dragStartRect)
        {
            // Raw extents run from the fixed anchor to the dragged corner of the candidate rect.
            var anchor = GetFixedCornerAnchor(tag, dragStartRect);
            double rawWidth, rawHeight;

            switch (tag)
            {
                case "SE":
                    rawWidth = draggedRect.Right - anchor.X;
                    rawHeight = draggedRect.Bottom - anchor.Y;
                    break;
                case "NW":
                    rawWidth = anchor.X - draggedRect.Left;
                    rawHeight = anchor.Y - draggedRect.Top;
                    break;
                case "NE":
                    rawWidth = draggedRect.Right - anchor.X;
                    rawHeight = anchor.Y - draggedRect.Top;
                    break;
                case "SW":
                    rawWidth = anchor.X - draggedRect.Left;
                    rawHeight = draggedRect.Bottom - anchor.Y;
                    break;
                default:
                    return draggedRect;
            }

            // When the dragged corner reaches or crosses the anchor on either axis, the result is
            // a 32x32 rect at the anchor. ClampCornerToImage refits the ratio afterwards.
            rawWidth = Math.Max(0, rawWidth);
            rawHeight = Math.Max(0, rawHeight);
            if (rawWidth < 1e-6 || rawHeight < 1e-6)
                return BuildRectFromFixedAnchor(tag, anchor, MinCropWidth, MinCropHeight);

            // Only the shorter side grows, so the result still contains the dragged corner.
            // Example: aspect 1.5, anchor (100,100), SE dragged to (400,200). Raw size is 300x100,
            // whose ratio 3 exceeds 1.5, so height becomes 200 and the result is
            // (100,100,300,200).
            if (rawWidth / rawHeight > aspect)
                rawHeight = rawWidth / aspect;
            else
                rawWidth = rawHeight * aspect;

            return BuildRectFromFixedAnchor(tag, anchor, rawWidth, rawHeight);
        }

        /// <summary>
        /// 边缘拖拽：以对侧边中点为稳定锚点，另一轴随目标比例推导
        /// </summary>
        private static Rect ApplyFixedAspectEdge(Rect draggedRect, string tag, double aspect, Rect anchorRect)
        {
            // The drag sets one dimension, measured from the opposite edge of the start rect, and
            // the other follows from the ratio, centred on the start rect's centre line. Example:
            // aspect 2, start (100,100,200,100), N edge dragged to 80. Height is 120 and width
            // 240, centred on x = 200, giving (80,80,240,120).
            double anchorCenterX = anchorRect.Left + anchorRect.Width / 2;
            double anchorCenterY = anchorRect.Top + anchorRect.Height / 2;
            double width, height;

            switch (tag)
            {
                case "N":
                    height = Math.Max(0, anchorRect.Bottom - draggedRect.Top);
                    width = height * aspect;
                    return new Rect(
                        anchorCenterX - width / 2,
                        anchorRect.Bottom - height,
                        width,
                        height);
                case "S":
                    height = Math.Max(0, draggedRect.Bottom - anchorRect.Top);
                    width = height * aspect;
                    return new Rect(
                        anchorCenterX - width / 2,
                        anchorRect.Top,
                        width,
                        height);
                case "W":
                    width = Math.Max(0, anchorRect.Right - draggedRect.Left);
                    height = width / aspect;
                    return new Rect(
                        anchorRect.Right - width,
                        anchorCenterY - height / 2,
                        width,
                        height);
                case "E":
                    width = Math.Max(0, draggedRect.Right - anchorRect.Left);
                    height = width / aspect;
                    return new Rect(
                        anchorRect.Left,
                        anchorCenterY - height / 2,
                        width,
                        height);
                default:
                    return draggedRect;
            }
        }

        /// <summary>
        /// 边缘比例锁定：最大矩形不越界时，锚定对侧边（底/顶/右/左）；不足时中心居中 + 窗口夹紧
        /// </summary>
        private Rect ClampEdgeToImage(Rect rect, string tag, double aspect, Rect anchorRect)
        {
            // Each case does the same steps. It caps the dragged dimension by the space between
            // the fixed edge and the image edge, caps the other dimension by the image size,
            // raises both to the minimum, and refits the ratio by growing the smaller side. It
            // then centres on the start rect and shifts along the cross axis back inside the
            // image.
            if (_imageDisplayRect.Width <= 0 || _imageDisplayRect.Height <= 0)
                return rect;

            double anchorCenterX = anchorRect.Left + anchorRect.Width / 2;
            double anchorCenterY = anchorRect.Top + anchorRect.Height / 2;
            double rw = _imageDisplayRect.Width;
            double rh = _imageDisplayRect.Height;
            // The minimum is lowered to the image size, so a small displayed image can still hold
            // the crop.
            double minW = Math.Min(MinCropWidth, rw);
            double minH = Math.Min(MinCropHeight, rh);

            double width = rect.Width;
            double height = rect.Height;

            switch (tag)
            {
                case "N":
                    // 底边固定，允许延伸到画面顶部
                {
                    // Example: display (0,0,800,600), bottom edge at 500, aspect 2, candidate
                    // 1200x600. Height is capped to 500, making width 1000. Width is then capped
                    // to 800, making height 400. With a centre x of 500, the result is
                    // (100,100,800,400).
                    double maxH = anchorRect.Bottom - _imageDisplayRect.Top;
                    if (height > maxH)
                    {
                        height = maxH;
                        width = height * aspect;
                    }

                    if (width > rw)
                    {
                        width = rw;
                        height = width / aspect;
                    }

                    width = Math.Max(minW, width);
                    height = Math.Max(minH, height);
                    if (width / height > aspect)
                        height = width / aspect;
                    else
                        width = height * aspect;

                    double left = anchorCenterX - width / 2;
                    double top = anchorRect.Bottom - height;
                    if (left < _imageDisplayRect.Left) left = _imageDisplayRect.Left;
                    if (left + width > _imageDisplayRect.Right) left = _imageDisplayRect.Right - width;
                    return new Rect(left, top, width, height);
                }
                case "S":
                    // 顶边固定
                {
                    double maxH = _imageDisplayRect.Bottom - anchorRect.Top;
                    if (height > maxH)
                    {
                        height = maxH;
                        width = height * aspect;
                    }

                    if (width > rw)
                    {
                        width = rw;
                        height = width / aspect;
                    }

                    width = Math.Max(minW, width);
                    height = Math.Max(minH, height);
                    if (width / height > aspect)
                        height = width / aspect;
                    else
                        width = height * aspect;

                    double left = anchorCenterX - width / 2;
                    double top = anchorRect.Top;
                    if (left < _imageDisplayRect.Left) left = _imageDisplayRect.Left;
                    if (left + width > _imageDisplayRect.Right) left = _imageDisplayRect.Right - width;
                    return new Rect(left, top, width, height);
                }
                case "W":
                    // 右边固定
                {
                    double maxW = anchorRect.Right - _imageDisplayRect.Left;
                    if (width > maxW)
                    {
                        width = maxW;
                        height = width / aspect;
                    }

                    if (height > rh)
                    {
                        height = rh;
                        width = height * aspect;
                    }

                    width = Math.Max(minW, width);
                    height = Math.Max(minH, height);
                    if (width / height > aspect)
                        height = width / aspect;
                    else
                        width = height * aspect;

                    double left = anchorRect.Right - width;
                    double top = anchorCenterY - height / 2;
                    if (top < _imageDisplayRect.Top) top = _imageDisplayRect.Top;
                    if (top + height > _imageDisplayRect.Bottom) top = _imageDisplayRect.Bottom - height;
                    return new Rect(left, top, width, height);
                }
                case "E":
                    // 左边固定
                {
                    double maxW = _imageDisplayRect.Right - anchorRect.Left;
                    if (width > maxW)
                    {
                        width = maxW;
                        height = width / aspect;
                    }

                    if (height > rh)
                    {
                        height = rh;
                        width = height * aspect;
                    }

                    width = Math.Max(minW, width);
                    height = Math.Max(minH, height);
                    if (width / height > aspect)
                        height = width / aspect;
                    else
                        width = height * aspect;

                    double left = anchorRect.Left;
                    double top = anchorCenterY - height / 2;
                    if (top < _imageDisplayRect.Top) top = _imageDisplayRect.Top;
                    if (top + height > _imageDisplayRect.Bottom) top = _imageDisplayRect.Bottom - height;
                    return new Rect(left, top, width, height);
                }
                default:
                    return rect;
            }
        }

        /// <summary>
        /// 边角比例锁定：限制在窗口内，且保持拖动角点尽量可见（固定对角为锚）
        /// </summary>
        private Rect ClampCornerToImage(Rect rect, string tag, double aspect, Rect dragStartRect)
        {
            // First caps the rect to the whole image. It then caps the growth from the fixed
            // anchor toward each image edge, recomputing the other side after every cap. Finally
            // it raises to the minimum and refits the ratio before rebuilding from the anchor.
            if (_imageDisplayRect.Width <= 0 || _imageDisplayRect.Height <= 0)
                return rect;

            var anchor = GetFixedCornerAnchor(tag, dragStartRect);
            double dw = _imageDisplayRect.Width;
            double dh = _imageDisplayRect.Height;
            double minW = Math.Min(MinCropWidth, dw);
            double minH = Math.Min(MinCropHeight, dh);

            double width = rect.Width;
            double height = rect.Height;

            if (width > dw)
            {
                width = dw;
                height = width / aspect;
            }

            if (height > dh)
            {
                height = dh;
                width = height * aspect;
            }

            switch (tag)
            {
                case "SE":
                    // Example: display (0,0,800,600), anchor (500,100), aspect 1.5, candidate
                    // 450x300. Width is capped to 800-500 = 300, so height becomes 200. The bottom
                    // at 300 fits, so the result is (500,100,300,200).
                    if (anchor.X + width > _imageDisplayRect.Right)
                    {
                        width = _imageDisplayRect.Right - anchor.X;
                        height = width / aspect;
                    }

                    if (anchor.Y + height > _imageDisplayRect.Bottom)
                    {
                        height = _imageDisplayRect.Bottom - anchor.Y;
                        width = height * aspect;
                    }
                    break;
                case "NW":
                    if (anchor.X - width < _imageDisplayRect.Left)
                    {
                        width = anchor.X - _imageDisplayRect.Left;
                        height = width / aspect;
                    }

                    if (anchor.Y - height < _imageDisplayRect.Top)
                    {
                        height = anchor.Y - _imageDisplayRect.Top;
                        width = height * aspect;
                    }
                    break;
                case "NE":
                    if (anchor.X + width > _imageDisplayRect.Right)
                    {
                        width = _imageDisplayRect.Right - anchor.X;
                        height = width / aspect;
                    }

                    if (anchor.Y - height < _imageDisplayRect.Top)
                    {
                        height = anchor.Y - _imageDisplayRect.Top;
                        width = height * aspect;
                    }
                    break;
                case "SW":
                    if (anchor.X - width < _imageDisplayRect.Left)
                    {
                        width = anchor.X - _imageDisplayRect.Left;
                        height = width / aspect;
                    }

                    if (anchor.Y + height > _imageDisplayRect.Bottom)
                    {
                        height = _imageDisplayRect.Bottom - anchor.Y;
                        width = height * aspect;
                    }
                    break;
            }

            // Raises to the minimum first, then grows the smaller side so the ratio matches
            // exactly before the rect is rebuilt from the anchor.
            width = Math.Max(minW, width);
            height = Math.Max(minH, height);
            if (width / height > aspect)
                height = width / aspect;
            else
                width = height * aspect;

            return BuildRectFromFixedAnchor(tag, anchor, width, height);
        }
    }
}
