  /*
   * Code-behind for the second loading animation control; the constructor only loads its
   * XAML-defined content.
   */
  using System.Windows.Controls;

  namespace Brireria.UI.Common.View
  {
      /// <summary>
      /// LoadingAnimationControlV2.xaml 的交互逻辑
      /// </summary>
      public partial class LoadingAnimationV2Control : UserControl
      {
          public LoadingAnimationV2Control()
          {
              InitializeComponent();
          }
      }
  }
