using System.Collections.ObjectModel;
using System.Linq;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// audioListN.json: the background music of a page or window, played in order.
/// </summary>
public class AudioListData
{
    /// <summary>
    /// File name of this list in the plan ("audioListN.json").
    /// </summary>
    public string AudioGroup { get; set; }

    public ObservableCollection<AudioDetail> audioList { get; set; } = new();

    /// <summary>
    /// Playing time of the whole list in ms.
    /// </summary>
    public long duration { get; set; }

    public void SetDurationTime() => duration = audioList?.Sum(a => a.duration) ?? 0;
}

/// <summary>
/// One track: dataSource is the file name in the audio folder, originalDataSource the file the
/// user picked.
/// </summary>
public class AudioDetail
{
    public int Index { get; set; }

    public string dataSource { get; set; }

    public string originalDataSource { get; set; }

    public long duration { get; set; }
}
