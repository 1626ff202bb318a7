  /*
   * Holds the image path shown by the picture preview window; the constructor writes the field
   * directly, while later changes go through SetProperty.
   */
  using Brireria.Base.Uitls.Models;

  namespace Brireria.UI.Common.View
  {
      public class PicturePreviewWindowViewModel : LifecycleViewModelBase
      {
          private string _imagePath;
          public PicturePreviewWindowViewModel(string imagePath)
          {
              _imagePath = imagePath;
          }

          public string ImagePath
          {
              get => _imagePath;

              set => SetProperty(ref _imagePath , value , true);
          }

      }
  }
