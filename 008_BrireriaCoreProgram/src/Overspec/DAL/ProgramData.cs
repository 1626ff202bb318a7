using System.Collections.Generic;

namespace Brireria.Core.Program.Overspec.DAL;

/// <summary>
/// Over-spec rules request and answer for one program: its pages, windows and video files, and
/// whether any of them exceeds what the terminal model can play.
/// </summary>
public class ProgramData
{
    public int programId { get; set; }

    public string programUuid { get; set; }

    public string ProgramName { get; set; }

    public bool superScreen { get; set; }

    public bool synchrPlay { get; set; }

    public string ModelId { get; set; }

    public string Version { get; set; }

    public string Platform { get; set; }

    public bool OverSpec { get; set; }

    public List<PageItem> PageItems { get; set; } = new();
}

public class PageItem
{
    public PageInfo PageInfo { get; set; }
}

public class PageInfo
{
    public int PageId { get; set; }

    public string pageName { get; set; }

    public List<WindowInfo> WindowInfoList { get; set; } = new();

    public OverSpecThroughput overSpecThroughput { get; set; }
}

/// <summary>
/// Windows a page opens against the most the terminal allows.
/// </summary>
public class OverSpecThroughput
{
    public int maxWindowCount { get; set; }

    public int ActualWindowCount { get; set; }
}

public class WindowInfo
{
    public int WindowId { get; set; }

    public int WindowPriority { get; set; }

    public List<MediaInfo> MediaInfos { get; set; } = new();

    public List<MediaInfo> OverSpecInfos { get; set; } = new();
}

/// <summary>
/// A video file as the rules library reads and answers it; sizes and rates are strings as in its JSON.
/// mediaExtend carries the widget Uuid, mediaReserve the widget name.
/// </summary>
public class MediaInfo
{
    public int MediaId { get; set; }

    public string MediaPath { get; set; }

    public string Width { get; set; }

    public string Height { get; set; }

    public string FramesPerSecond { get; set; }

    public string Postfix { get; set; }

    public string ByteRate { get; set; }

    public string Codec { get; set; }

    public string AudioCodec { get; set; }

    public string IsVFR { get; set; }

    public string ChromaSubsampling { get; set; }

    public string BitDepth { get; set; }

    public string IsHdr { get; set; }

    public string mediaExtend { get; set; }

    public string mediaReserve { get; set; }

    public List<int> overSpecErrorCode { get; set; }
}

public class MediaInfoJson
{
    public MediaInfo mediaInfo { get; set; }
}
