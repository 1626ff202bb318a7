  /*
   * A Grid that shows nothing, a stack of loading bars or a retry panel, depending on LoadType.
   * While it is loaded, it listens to the static theme-change event and rebuilds the bars with
   * colors looked up from the current resources. Changing LoadingAnimationSize also rebuilds them.
   * In the error state, the retry button runs ReadBackCommand.
   */
  using Config;
  using Brireria.Base.Utils.Helper;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  namespace Brireria.UI.Common.View
  {

      /// <summary>
      /// LoadingView.xaml 的交互逻辑
      /// </summary>
      public partial class LoadingView : Grid
      {
          public LoadingView() {
              InitializeComponent();
              Loaded += OnLoaded;
              Unloaded += OnUnloaded;
          }

          private void OnLoaded(object sender , RoutedEventArgs e)
          {
              // Removing the handler before adding it keeps a single subscription if Loaded fires
              // more than once without Unloaded in between.
              CommonAppConfig.AppThemeTypeChanged -= OnThemeChanged;
              CommonAppConfig.AppThemeTypeChanged += OnThemeChanged;
              // Rebuilding on each load lets the bars pick up a theme that changed while the view
              // was unloaded.
              UpdateLoadingAnimation(LoadingAnimationSize);
          }

          private void OnUnloaded(object sender , RoutedEventArgs e)
          {
              // Without this, the static event would keep a reference to this view through the
              // handler after it leaves the tree.
              CommonAppConfig.AppThemeTypeChanged -= OnThemeChanged;
          }

          private void OnThemeChanged(object sender , AppThemeType e)
          {
              UpdateLoadingAnimation(LoadingAnimationSize);
          }

          public int LoadingAnimationSize
          {
              get => (int)GetValue(LoadingAnimationSizeProperty);

              set => SetValue(LoadingAnimationSizeProperty , value);
          }

          public static readonly DependencyProperty LoadingAnimationSizeProperty = DependencyProperty.Register(
              "LoadingAnimationSize" , typeof(int) , typeof(LoadingView) ,
              new PropertyMetadata(2 , OnLoadingAnimationSizeChanged)
          );

          private static void OnLoadingAnimationSizeChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
          {
              if (d is LoadingView control)
              {
                  if (e.NewValue is int loadingAnimationSize)
                  {
                      control.UpdateLoadingAnimation(loadingAnimationSize);
                  }
              }
          }

          /// <summary>
          /// Every call discards and recreates all bars, so their colors are read fresh. The first
          /// bar is added unconditionally, with BgWidthPercent 0.5 and no top margin. The loop adds
          /// the rest with an 18-unit top margin and the default percent of 1. A size of 3 gives
          /// three bars, while a size of 1, 0 or any negative number gives one.
          /// </summary>
          public void UpdateLoadingAnimation(int loadingAnimationSize)
          {
              loadingStackPanel.Children.Clear();
              // If the lookup yields null, the background falls back to Transparent; the color
              // lookup is given default(Color) as its fallback value.
              var bg   = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("LoadingAnimControlBg" , null) ?? Brushes.Transparent;
              var loadingColor   = ResourceDictionaryManager.GetResourceObj<Color>("LoadingAnimControlLoadingBgColor" , default(Color));
              var control = new LoadingAnimationControl
              {
                  BgWidthPercent    = 0.5f ,
                  BackgroundColor   = bg,
                  LoadingColor = loadingColor
              };
              loadingStackPanel.Children.Add(control);
              for (int i = 1 ; i < loadingAnimationSize ; i++)
              {
                  var loadingAnimationControl = new LoadingAnimationControl()
                  {
                      Margin          = new Thickness(0 , 18 , 0 , 0) ,
                      BackgroundColor = bg,
                      LoadingColor = loadingColor
                  };
                  loadingStackPanel.Children.Add(loadingAnimationControl);
              }
          }


          public LoadType LoadType
          {
              get => (LoadType)GetValue(LoadTypeProperty);

              set => SetValue(LoadTypeProperty , value);
          }

          public static readonly DependencyProperty LoadTypeProperty = DependencyProperty.Register(
              "LoadType" , typeof(LoadType) , typeof(LoadingView) ,
              new PropertyMetadata(LoadType.Success , OnIsLoadingChanged)
          );

          /// <summary>
          /// Success collapses the whole view. Loading shows it with only the bars, and Error shows
          /// it with only the retry panel. Any other value shows the view with both panels
          /// collapsed. The callback runs only on a change, so until LoadType is first set to
          /// something other than Success, the visibilities are those declared in the XAML.
          /// </summary>
          private static void OnIsLoadingChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
          {
              if (d is LoadingView control)
              {
                  if (e.NewValue is LoadType loadType)
                  {
                      control.Visibility = loadType == LoadType.Success ? Visibility.Collapsed : Visibility.Visible;
                      control.loadingStackPanel.Visibility = loadType == LoadType.Loading
                          ? Visibility.Visible
                          : Visibility.Collapsed;
                      control.readbackStackPanel.Visibility = loadType == LoadType.Error
                          ? Visibility.Visible
                          : Visibility.Collapsed;
                  }
              }
          }

          public ICommand ReadBackCommand
          {
              get => (ICommand)GetValue(ReadBackCommandProperty);

              set => SetValue(ReadBackCommandProperty, value);
          }

          public static readonly DependencyProperty ReadBackCommandProperty = DependencyProperty.Register(
              "ReadBackCommand" , typeof(ICommand) , typeof(LoadingView) ,
              new PropertyMetadata(null , OnReadBackCommandChanged)
          );

          private static void OnReadBackCommandChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
          {
          }

          private void TwoImageToggleButton_Click(object sender, RoutedEventArgs e)
          {
              // Runs the command with a null parameter and does nothing when no command is bound.
              ReadBackCommand?.Execute(null);
          }
      }
  }
