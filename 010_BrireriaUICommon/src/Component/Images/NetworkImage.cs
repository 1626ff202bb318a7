/*
 * An Image control that shows the picture named by ImageUrl and fetches it according to
 * ImageUrlType. "Gateway" downloads bytes through GatewayProtocol, "Local" reads a file path, and
 * any other value loads an absolute URI through WPF with a cache-if-available policy. Changing
 * either property reloads the image. The loading image shows first, and the error image shows for
 * an empty URL or a failed load. Only the Gateway route finishes asynchronously, and it checks
 * that the URL and type are still current before showing its result.
 */
using brireria.Core.Device.Protocol;
using System;
using System.IO;
using System.Net.Cache;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brireria.UI.Common.Component.Images
{
    /// <summary>
    /// 一个网络图片自定义控件，带缓存
    /// </summary>
    public class NetworkImage : Image
    {
        public static readonly DependencyProperty LoadingImageSourceProperty = DependencyProperty.Register(
            "LoadingImageSource",
            typeof(ImageSource),
            typeof(NetworkImage),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ErrorImageSourceProperty = DependencyProperty.Register(
            "ErrorImageSource",
            typeof(ImageSource),
            typeof(NetworkImage),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register(
            "ImageUrl",
            typeof(string),
            typeof(NetworkImage),
            new PropertyMetadata("", OnImageUrlChanged));

        /// <summary>
        /// Defaults to "Gateway", so a control that never sets the type uses the gateway download.
        /// </summary>
        public static readonly DependencyProperty ImageUrlTypeProperty = DependencyProperty.Register(
            "ImageUrlType",
            typeof(string),
            typeof(NetworkImage),
            new PropertyMetadata("Gateway", OnImageUrlTypeChanged));

        public ImageSource LoadingImageSource
        {
            get => (ImageSource)GetValue(LoadingImageSourceProperty);
            set => SetValue(LoadingImageSourceProperty, value);
        }

        public ImageSource ErrorImageSource
        {
            get => (ImageSource)GetValue(ErrorImageSourceProperty);
            set => SetValue(ErrorImageSourceProperty, value);
        }

        public string ImageUrl
        {
            get => (string)GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }

        public string ImageUrlType
        {
            get => (string)GetValue(ImageUrlTypeProperty);
            set => SetValue(ImageUrlTypeProperty, value);
        }

        private static void OnImageUrlTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NetworkImage ni)
            {
                if (e.NewValue is string type)
                {
                    // The property already holds this value, so assigning it changes nothing and
                    // does not call this method again.
                    ni.ImageUrlType = type;
                    // Reloads only when there is a URL; an empty one leaves the current image as
                    // it is.
                    if (!string.IsNullOrEmpty(ni.ImageUrl))
                    {
                        LoadImage(ni, ni.ImageUrl);
                    }
                }
            }
        }

        private static void OnImageUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NetworkImage ni)
            {
                LoadImage(ni, e.NewValue as string);
            }
        }

        /// <summary>
        /// Every route first sets Source synchronously, either to the loading image or to the error
        /// image for an empty URL.
        /// </summary>
        private static void LoadImage(NetworkImage ni, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                ni.Source = ni.ErrorImageSource;
                return;
            }
            ni.Source = ni.LoadingImageSource;

            if (ni.ImageUrlType == "Gateway")
            {
                // Not awaited. The async continuation resumes on the UI thread, so Source can be
                // set directly there. There is no cancellation, so a response that arrives after
                // the URL or type has changed is ignored.
                _ = LoadGatewayImageImpl(ni, url);
            }
            else if (ni.ImageUrlType == "Local")
            {
                LoadLocalImageImpl(ni, url);
            }
            else
            {
                LoadHttpsImageImpl(ni, url);
            }
        }

        private static async Task LoadGatewayImageImpl(NetworkImage ni, string url)
        {
            try
            {
                var data = await GatewayProtocol.Instance.DownloadBytes(url);
                if (ni.ImageUrl != url || ni.ImageUrlType != "Gateway")
                {
                    return;
                }
                if (data != null)
                {
                    // OnLoad makes EndInit decode the whole buffer, so the MemoryStream can be
                    // disposed straight afterwards.
                    var bitmap = new BitmapImage();
                    using (var ms = new MemoryStream(data))
                    {
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = ms;
                        bitmap.EndInit();
                    }
                    ni.Source = bitmap;
                }
                else
                {
                    // Null data means the download produced nothing, so the error image is shown.
                    ni.Source = ni.ErrorImageSource;
                }
            }
            catch (Exception)
            {
                // Only a request that is still current may show the error image; a stale failure
                // is dropped.
                if (ni.ImageUrl == url && ni.ImageUrlType == "Gateway")
                {
                    ni.Source = ni.ErrorImageSource;
                }
            }
        }

        private static void LoadHttpsImageImpl(NetworkImage ni, string url)
        {
            // A relative or malformed string shows the error image.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                ni.Source = ni.ErrorImageSource;
                return;
            }
            var bitmap = new BitmapImage();

            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // CacheIfAvailable serves the URI from the cache when a copy exists and asks the
            // server only when none does.
            bitmap.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);
            bitmap.UriSource = uri;
            // For a remote URI, WPF can keep downloading after EndInit returns, so Source gets a
            // bitmap that fills in later.
            bitmap.EndInit();

            ni.Source = bitmap;
        }

        /// <summary>
        /// 加载本地图片
        /// </summary>
        private static void LoadLocalImageImpl(NetworkImage ni, string LocalPath)
        {
            if (!File.Exists(LocalPath))
            {
                ni.Source = ni.ErrorImageSource;
                return;
            }

            // File.Exists already ruled out null. The file can still vanish between the check and
            // the open; that, or a file that is not a valid image, shows the error image.
            try
            {
                using var fileStream = new FileStream(LocalPath ?? "", FileMode.Open, FileAccess.Read);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = fileStream;
                bitmap.EndInit();
                // Freezing makes the bitmap read-only and usable from any thread.
                bitmap.Freeze();
                ni.Source = bitmap;
            }
            catch (Exception)
            {
                ni.Source = ni.ErrorImageSource;
            }
        }
    }
}
