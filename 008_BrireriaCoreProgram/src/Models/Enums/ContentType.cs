/*
 * Page or playlist content, serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum ContentType
{
    PAGE = 0,
    PLAYLIST = 1
}
