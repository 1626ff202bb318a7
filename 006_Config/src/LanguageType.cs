/*
 * Language choices written to JSON by name; members after TW continue numbering from 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Config;

[JsonConverter(typeof(StringEnumConverter))]
public enum LanguageType
{
    ZH = 0,
    TW = 1,
    EN,
    FR,
    ES,
    JP,
    KO,
    AR,
    IT,
    PT,
    DE,
    TR,
}
