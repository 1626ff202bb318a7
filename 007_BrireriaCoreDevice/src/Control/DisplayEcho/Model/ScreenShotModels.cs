/*
 * Request and reply models for the gateway screenshot call, mapped to lowercase JSON names. The
 * reply repeats the size and format and carries the image by path, by inline Base64, or both.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.DisplayEcho.Model;

/// <summary>
/// 截屏请求：输出宽高与图片格式
/// </summary>
public class ScreenShotRequestData
{
    public ScreenShotRequestData(int width, int height, string suffix)
    {
        Width = width;
        Height = height;
        Suffix = suffix;
    }

    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    [JsonProperty("suffix")]
    public string Suffix { get; set; }
}

/// <summary>
/// 截屏应答：图片在终端上的路径，以及 base64 编码的图片内容（可无）
/// </summary>
public class ScreenShotData
{
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    [JsonProperty("suffix")]
    public string Suffix { get; set; }

    /// <summary>
    /// DisplayEchoRepository checks this before Path. When it is non-empty the image is decoded
    /// from it, and Path is not used.
    /// </summary>
    [JsonProperty("base64")]
    public string Base64 { get; set; }
}
