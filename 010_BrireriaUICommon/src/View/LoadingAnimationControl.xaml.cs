  /*
   * Animates a bar, LoadingBorder, so that it slides left to right across the control forever, by
   * running a DoubleAnimation on the X of a TranslateTransform attached to it. The animation
   * starts on Loaded and is torn down on Unloaded. StartLoadingAnimation first calls
   * StopLoadingAnimation, so a restart never leaves two transforms or listeners alive. BgBorder's
   * width follows ActualWidth times BgWidthPercent, and a value-changed listener on X hides the
   * bar once it passes the end of BgBorder. Changing the duration or any size property restarts
   * the animation from its start position while the control is loaded.
   */
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  namespace Brireria.UI.Common.View
  {
      /// <summary>
      /// LoadingAnimationControl.xaml 的交互逻辑
      /// </summary>
      public partial class LoadingAnimationControl : UserControl
      {
          public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
              "BackgroundColor" , typeof(Brush) , typeof(LoadingAnimationControl) , new PropertyMetadata(Brushes.Transparent)
          );

          public static readonly DependencyProperty LoadingColorProperty = DependencyProperty.Register(
              "LoadingColor" , typeof(Color) , typeof(LoadingAnimationControl) , new PropertyMetadata(Colors.White)
          );

          public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(
              "AnimationDuration" , typeof(double) , typeof(LoadingAnimationControl) ,
              new PropertyMetadata(2.0 , OnAnimationDurationChanged)
          );

          public static readonly DependencyProperty LoadingHeightProperty = DependencyProperty.Register(
              "LoadingHeight" , typeof(double) , typeof(LoadingAnimationControl) , new PropertyMetadata(20.0 , OnSizeChanged)
          );

          public static readonly DependencyProperty LoadingWidthProperty = DependencyProperty.Register(
              "LoadingWidth" , typeof(double) , typeof(LoadingAnimationControl) , new PropertyMetadata(160.0 , OnSizeChanged)
          );

          public static readonly DependencyProperty BgWidthPercentProperty = DependencyProperty.Register(
              "BgWidthPercent" , typeof(float) , typeof(LoadingAnimationControl) , new PropertyMetadata(1f , OnSizeChanged)
          );
          /// <summary>
          /// Kept beside the transform so StopLoadingAnimation can detach OnTranslateXChanged from
          /// the same transform it was added to.
          /// </summary>
          private DependencyPropertyDescriptor _translateXDescriptor;
          private TranslateTransform           _translateTransform;

          public LoadingAnimationControl()
          {
              InitializeComponent();
              Loaded   += OnLoaded;
              Unloaded += OnUnloaded;
          }

          public Brush BackgroundColor
          {
              get => (Brush)GetValue(BackgroundColorProperty);

              set => SetValue(BackgroundColorProperty , value);
          }

          public Color LoadingColor
          {
              get => (Color)GetValue(LoadingColorProperty);

              set => SetValue(LoadingColorProperty , value);
          }

          public double AnimationDuration
          {
              get => (double)GetValue(AnimationDurationProperty);

              set => SetValue(AnimationDurationProperty , value);
          }

          public double LoadingHeight
          {
              get => (double)GetValue(LoadingHeightProperty);

              set => SetValue(LoadingHeightProperty , value);
          }

          public double LoadingWidth
          {
              get => (double)GetValue(LoadingWidthProperty);

              set => SetValue(LoadingWidthProperty , value);
          }

          public float BgWidthPercent
          {
              get => (float)GetValue(BgWidthPercentProperty);

              // Values set through this property are clamped to 0..1, so 1.5 stores 1 and -0.2
              // stores 0.
              set => SetValue(BgWidthPercentProperty , Math.Min(1f , Math.Max(0f , value)));
          }

          private void OnLoaded(object sender , RoutedEventArgs e)
          {
              StartLoadingAnimation();
          }

          private void OnUnloaded(object sender , RoutedEventArgs e)
          {
              StopLoadingAnimation();
          }

          private void StartLoadingAnimation()
          {
              // 先停止现有动画并清理资源
              StopLoadingAnimation();

              LoadingBorder.Width  = LoadingWidth;
              LoadingBorder.Height = LoadingHeight;

              // The bar starts half its width left of the origin and ends one full width past the
              // right edge. With LoadingWidth 160 and ActualWidth 400 it runs from -80 to 560 over
              // AnimationDuration seconds (2 by default), then jumps back and repeats.
              DoubleAnimation animation = new DoubleAnimation
              {
                  From           = -LoadingWidth / 2 ,
                  To             = ActualWidth + LoadingWidth ,
                  Duration       = TimeSpan.FromSeconds(AnimationDuration) ,
                  RepeatBehavior = RepeatBehavior.Forever
              };

              // Each start makes a new transform, so the one dropped by StopLoadingAnimation
              // carries no leftover animation or listener.
              _translateTransform      = new TranslateTransform();
              LoadingBorder.RenderTransform = _translateTransform;

              _translateXDescriptor =
                  DependencyPropertyDescriptor.FromProperty(TranslateTransform.XProperty , typeof(TranslateTransform));
              // The listener is registered before the animation begins, so the first animated X
              // values already drive visibility.
              _translateXDescriptor?.AddValueChanged(_translateTransform , OnTranslateXChanged);
              _translateTransform.BeginAnimation(TranslateTransform.XProperty , animation);
          }

          private void StopLoadingAnimation()
          {
              if (_translateTransform != null)
              {
                  // Passing null removes the animation, and X falls back to its base value.
                  _translateTransform.BeginAnimation(TranslateTransform.XProperty , null);
                  _translateXDescriptor?.RemoveValueChanged(_translateTransform , OnTranslateXChanged);
              }

              // Clearing both fields and the render transform puts the bar back at its
              // untranslated position. Making it visible undoes any Hidden state left by
              // OnTranslateXChanged.
              _translateTransform           = null;
              _translateXDescriptor         = null;
              LoadingBorder.RenderTransform = null;

              // 恢复元素显示
              LoadingBorder.Visibility = Visibility.Visible;
          }

          private void OnTranslateXChanged(object sender , EventArgs e)
          {
              if (sender is TranslateTransform transform)
              {
                  // With BgBorder 200 wide (400 × 0.5) and LoadingWidth 160, the bar is hidden
                  // once X reaches 200 - 80 = 120. It is shown again after the loop restarts at
                  // -80.
                  double xPos = transform.X;
                  // 超出背景范围时隐藏
                  LoadingBorder.Visibility =
                      xPos >= BgBorder.Width - LoadingWidth / 2 ? Visibility.Hidden : Visibility.Visible;
              }
          }

          /// <summary>
          /// Only a loaded control restarts here. An unloaded one uses the new duration when
          /// OnLoaded starts the animation.
          /// </summary>
          private static void OnAnimationDurationChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
          {
              if (d is LoadingAnimationControl control && control.IsLoaded)
              {
                  control.StartLoadingAnimation();
              }
          }

          /// <summary>
          /// The width, height and percent properties share this callback. Sizes are applied at
          /// once, even before load, but the restart waits until the control is loaded.
          /// </summary>
          private static void OnSizeChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
          {
              if (d is LoadingAnimationControl control)
              {
                  control.LoadingBorder.Width  = control.LoadingWidth;
                  control.LoadingBorder.Height = control.LoadingHeight;
                  control.BgBorder.Width       = control.ActualWidth * control.BgWidthPercent;

                  // 如果动画正在运行 再从头开启动画
                  if (control.IsLoaded)
                  {
                      control.StartLoadingAnimation();
                  }
              }
          }

          /// <summary>
          /// Keeps BgBorder in proportion when the control itself is resized; for example, a width
          /// of 300 at 0.5 gives 150.
          /// </summary>
          protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
          {
              base.OnRenderSizeChanged(sizeInfo);
              BgBorder.Width = ActualWidth * BgWidthPercent;
          }
      }
  }
