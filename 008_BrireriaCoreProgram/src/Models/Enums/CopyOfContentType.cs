/*
 * Mirrors ContentType member for member, taking its numeric values, and serializes by name.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfContentType
    {
        PAGE = ContentType.PAGE,

        PLAYLIST = ContentType.PLAYLIST
    }
}
