/*
 * Escapes the path segments of a URL with Uri.EscapeDataString and leaves the scheme and host as
 * they are; input with too few parts yields an empty string.
 */
namespace Brireria.Base.Utils.Helper;

public static class URLEscapeDataStringHelper
{
    /// <summary>
    /// 获取编码后的url
    /// </summary>
    /// <param name="thumbnailUrl"></param>
    /// <returns></returns>
    public static string GetEscapeDataString(this string thumbnailUrl)
    {
        string url = "";
        string[] arrPicUrl = thumbnailUrl.Split('/');

        if (arrPicUrl != null && arrPicUrl.Length > 3)
        {
            for (int i = 3; i < arrPicUrl.Length; i++)
            {
                arrPicUrl[i] = System.Uri.EscapeDataString(arrPicUrl[i]);
            }

            url = string.Join("/", arrPicUrl);
        }

        return url;
    }
}
