/*
 * Loads an existing image file path into a BitmapImage for binding. It returns null, so the bound
 * image shows nothing, when the value is not a string, is empty, is missing on disk or fails to
 * load. The conversion is one-way.
 */
using Brireria.Base.Uitls;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Brireria.UI.Program.Converters
{
    public class WebPImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string imagePath && !string.IsNullOrEmpty(imagePath) && FileHelper.IsExistFile(imagePath))
            {
                try
                {
                    var uri = new Uri(imagePath, UriKind.RelativeOrAbsolute);

                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not held open
                    // afterwards and load errors are raised inside this try block.
                    image.CacheOption = BitmapCacheOption.OnLoad; // 立即加载
                    image.UriSource = uri;
                    image.EndInit();

                    return image;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
