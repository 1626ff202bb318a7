namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// Video parameters a widget's file is transcoded to (stored with the widget).
/// </summary>
public class MediaInfo
{
    public string Width { get; set; }

    public string Height { get; set; }

    public string FPS { get; set; }

    public string Postfix { get; set; }

    public string ByteRate { get; set; }

    public string Codec { get; set; }

    public string AudioCodec { get; set; }

    public string IsVFR { get; set; }

    public string ChromaSubsampling { get; set; }

    public string BitDepth { get; set; }

    public string IsHdr { get; set; }
}
