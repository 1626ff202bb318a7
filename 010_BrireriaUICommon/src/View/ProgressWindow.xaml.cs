  /*
   * A progress dialog owned by, and sized to, the main window, or another window passed to
   * SetOwner. Its title, text, progress value, button visibility and button commands are
   * dependency properties for the XAML to bind. They default to placeholder strings, 0, a visible
   * cancel button and a hidden view button. The cancel and view buttons only run their commands,
   * while the close button runs CloseAction and then closes the window.
   */
  using System;
  using System.Windows;
  using System.Windows.Input;

  namespace Brireria.UI.Common.View
  {
      public partial class ProgressWindow : Window
      {
          public ProgressWindow()
          {
              InitializeComponent();
              // 初始化时设置所有者及尺寸
              Owner = Application.Current.MainWindow;
              // Width and height are copied once from the main window's current ActualWidth and
              // ActualHeight and do not follow later resizes; MainWindow must exist at
              // construction.
              Width = Application.Current.MainWindow.ActualWidth;
              Height = Application.Current.MainWindow.ActualHeight;
          }

          /// <summary>
          /// A null window is ignored, and the main window stays the owner. Otherwise, the owner
          /// and size are replaced with those of the given window.
          /// </summary>
          public void SetOwner(Window ownerWindow)
          {
              if (ownerWindow != null)
              {
                  Owner = ownerWindow;
                  Width = ownerWindow.ActualWidth;
                  Height = ownerWindow.ActualHeight;
              }
          }

          // 定义依赖属性：窗口标题
          public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(
              "WindowTitle" , typeof(string) , typeof(ProgressWindow) , new PropertyMetadata("Default Title")
          );

          public string WindowTitle
          {
              get => (string)GetValue(WindowTitleProperty);
              set => SetValue(WindowTitleProperty , value);
          }

          // 定义依赖属性：静态文本
          public static readonly DependencyProperty StaticTextProperty = DependencyProperty.Register(
              "StaticText" , typeof(string) , typeof(ProgressWindow) , new PropertyMetadata("Default Text")
          );

          public string StaticText
          {
              get => (string)GetValue(StaticTextProperty);
              set => SetValue(StaticTextProperty , value);
          }

          // 定义依赖属性：进度值
          public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register(
              "ProgressValue" , typeof(int) , typeof(ProgressWindow) , new PropertyMetadata(0)
          );

          /// <summary>
          /// No coercion is registered, so any int value is stored as given.
          /// </summary>
          public int ProgressValue
          {
              get => (int)GetValue(ProgressValueProperty);
              set => SetValue(ProgressValueProperty , value);
          }


          // 定义依赖属性：取消按钮是否可见
          public static readonly DependencyProperty IsCancelButtonVisibleProperty = DependencyProperty.Register(
              "IsCancelButtonVisible" , typeof(bool) , typeof(ProgressWindow) ,
              new PropertyMetadata(true)
          );

          public bool IsCancelButtonVisible
          {
              get => (bool)GetValue(IsCancelButtonVisibleProperty);
              set => SetValue(IsCancelButtonVisibleProperty , value);
          }


          // 定义依赖属性：查看按钮是否可见
          public static readonly DependencyProperty IsViewButtonVisibleProperty = DependencyProperty.Register(
              "IsViewButtonVisible" , typeof(bool) , typeof(ProgressWindow) , new PropertyMetadata(false)
          );

          public bool IsViewButtonVisible
          {
              get => (bool)GetValue(IsViewButtonVisibleProperty);
              set => SetValue(IsViewButtonVisibleProperty , value);
          }

          // 定义依赖属性：查看命令
          public static readonly DependencyProperty ViewCommandProperty = DependencyProperty.Register(
              "ViewCommand" , typeof(ICommand) , typeof(ProgressWindow)
          );

          /// <summary>
          /// Registered without metadata, so the command is null until set, and the view button
          /// then does nothing.
          /// </summary>
          public ICommand ViewCommand
          {
              get => (ICommand)GetValue(ViewCommandProperty);
              set => SetValue(ViewCommandProperty , value);
          }

          // 定义依赖属性：取消命令
          public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(
              "CancelCommand" , typeof(ICommand) , typeof(ProgressWindow)
          );

          public ICommand CancelCommand
          {
              get => (ICommand)GetValue(CancelCommandProperty);
              set => SetValue(CancelCommandProperty , value);
          }


          // 关闭按钮回调
          public Action CloseAction
          {
              get;
              set;
          }

          /// <summary>
          /// CloseAction runs while the window is still open; if it throws, Close is not reached.
          /// </summary>
          private void CloseButton_Click(object sender , RoutedEventArgs e)
          {
              CloseAction?.Invoke();
              Close();
          }

          /// <summary>
          /// Cancelling does not close the window; closing is left to the command or the caller.
          /// The command gets a null parameter.
          /// </summary>
          private void CancelButton_Click(object sender , RoutedEventArgs e)
          {
              CancelCommand?.Execute(null);
          }

          private void ViewButton_Click(object sender , RoutedEventArgs e)
          {
              ViewCommand?.Execute(null);
          }
      }
  }
