using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// Metadata of a stream-media widget: the stream address, and whether the editor is loading the
/// stream's information.
/// </summary>
public class SteamMediaData
{
    public SteamMediaItem ModelData { get; set; } = new();

    /// <summary>
    /// Editor state only; it is not stored with the program.
    /// </summary>
    [JsonIgnore]
    public bool IsLoadingInfo { get; set; }

    /// <summary>
    /// The stream itself; raises PropertyChanged when its address changes.
    /// </summary>
    public class SteamMediaItem : ViewModelBase
    {
        private string _url = "";

        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }
    }
}
