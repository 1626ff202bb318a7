using System;
using System.Collections.Generic;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Log.Model;
using Newtonsoft.Json.Linq;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// Readable texts of one run record: its type, its content line (built from the pieces that
    /// RunRecordContentTermConfig lists for the record's key), its result and who did it.
    /// </summary>
    public static class RunRecordDisplayTextConverter
    {
        /// <summary>
        /// Text shown for a record that cannot be parsed, when the resource has no entry.
        /// </summary>
        public const string ParseErrorText = "--";

        /// <summary>
        /// The record's type text (resource "RunRecord_Type_{type}", else the type number).
        /// </summary>
        public static string GetTypeDisplayText(RunRecordItem record)
        {
            if (record?.Type is not int type)
            {
                return ParseErrorText;
            }
            return ResourceDictionaryManager.GetResource($"RunRecord_Type_{type}", type.ToString());
        }

        /// <summary>
        /// A record without a type cannot be placed in the table.
        /// </summary>
        public static bool IsTypeParseError(RunRecordItem record) => record?.Type == null;

        /// <summary>
        /// 1 is success and 0 failure; a record without a result, or with an invalid one (2), shows "--".
        /// </summary>
        public static string GetResultDisplayText(RunRecordItem record)
        {
            if (record?.Result is not (0 or 1))
            {
                return ParseErrorText;
            }
            return record.Result == 1
                ? ResourceDictionaryManager.GetResource("RunRecord_Result_Success", "Success")
                : ResourceDictionaryManager.GetResource("RunRecord_Result_Failed", "Failed");
        }

        /// <summary>
        /// The operator source by its resource "RunRecord_Source_{source}"; an empty or unknown
        /// source shows the unknown text.
        /// </summary>
        public static string GetOperatorSourceDisplayText(RunRecordItem record)
        {
            var unknown = ResourceDictionaryManager.GetResource("RunRecord_Source_Unknown", ParseErrorText);
            var source = record?.OperatorSource;
            if (string.IsNullOrWhiteSpace(source))
            {
                return unknown;
            }
            return ResourceDictionaryManager.GetResource($"RunRecord_Source_{source.Replace(" ", string.Empty)}", unknown);
        }

        /// <summary>
        /// The content line, pieces joined by a space. The record's value is either a JSON object
        /// whose properties fill the named slots, or a plain text that fills every slot. A record
        /// whose key has no configured line, or a slot without a value, is a parse error; the raw
        /// value is shown then.
        /// </summary>
        public static (string Value, bool HasParseError) GetContentDisplayTextWithParseError(RunRecordItem record)
        {
            var raw = record?.Value ?? string.Empty;
            if (!RunRecordContentTermConfig.TryGetTermSpecs(record, out var specs))
            {
                return (string.IsNullOrEmpty(raw) ? ParseErrorText : raw, true);
            }

            var slots = ParseSlots(raw);
            var parts = new List<string>();
            foreach (var spec in specs)
            {
                if (spec.IsValueSlot || spec.IsFormatTerm)
                {
                    var value = GetSlotValue(slots, raw, spec.ValueSlotKey);
                    if (value == null)
                    {
                        return (string.IsNullOrEmpty(raw) ? ParseErrorText : raw, true);
                    }
                    parts.Add(spec.IsFormatTerm
                        ? FormatTerm(ResourceDictionaryManager.GetResource(spec.TermKey!, spec.TermKey), value)
                        : value);
                }
                else
                {
                    parts.Add(ResourceDictionaryManager.GetResource(spec.TermKey!, spec.TermKey));
                }
            }
            return (string.Join(" ", parts), false);
        }

        private static JObject? ParseSlots(string raw)
        {
            if (!raw.TrimStart().StartsWith("{"))
            {
                return null;
            }
            try
            {
                return JObject.Parse(raw);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        private static string? GetSlotValue(JObject? slots, string raw, string? slotKey)
        {
            if (slots == null)
            {
                return string.IsNullOrEmpty(raw) ? null : raw;
            }
            if (slotKey != null && slots.TryGetValue(slotKey, StringComparison.OrdinalIgnoreCase, out var token))
            {
                return token.Type == JTokenType.Null ? null : token.ToString();
            }
            return null;
        }

        private static string FormatTerm(string text, string value)
        {
            try
            {
                return text.Contains("{0}") ? string.Format(text, value) : $"{text} {value}";
            }
            catch (FormatException)
            {
                return $"{text} {value}";
            }
        }
    }
}
