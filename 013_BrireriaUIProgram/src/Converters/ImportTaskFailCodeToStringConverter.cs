/*
 * Maps a fail code from an import off the device to localized reason text for bindings.
 * GetResourceKey picks a resource key for each code. GetLocalizedMessage returns an empty string
 * for null or None and otherwise looks that key up. Convert sends both enum values and their
 * string forms through GetLocalizedMessage, and anything it cannot read is reported as OtherFail.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Brireria.Base.Utils.Helper;
using Brireria.Core.ProgramImport.Model;

namespace Brireria.UI.Program.Converters
{
    /// <summary>
    /// 将 ProgramImportFromDeviceFailCode 枚举转换为本地化的失败原因
    /// </summary>
    public class ImportTaskFailCodeToStringConverter : IValueConverter
    {
        public static string GetResourceKey(ProgramImportFromDeviceFailCode failCode)
        {
            // Only ProtocolError and SaveMediaFail have keys of their own. Every other code except
            // None, OtherFail included, shares the generic other-error key.
            string key = failCode switch
            {
                ProgramImportFromDeviceFailCode.None => string.Empty,
                ProgramImportFromDeviceFailCode.ProtocolError => "Program_Import_Fail_Protocol_Error",
                ProgramImportFromDeviceFailCode.SaveMediaFail => "Program_Import_Fail_Write_File_Error",
                _ => "Program_Import_Fail_Other_Error",
            };
            return key;
        }
        public static string GetLocalizedMessage(ProgramImportFromDeviceFailCode? failCode)
        {
            // Null and None stop here, so a missing failure never triggers a resource lookup and
            // gives empty text.
            if (failCode == null || failCode == ProgramImportFromDeviceFailCode.None)
            {
                return string.Empty;
            }
            string key = GetResourceKey(failCode.Value);
            return !string.IsNullOrEmpty(key) ? ResourceDictionaryManager.GetResource(key, null) : string.Empty;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProgramImportFromDeviceFailCode failCode)
            {
                return GetLocalizedMessage(failCode);
            }

            // A bound string such as "ProtocolError" resolves the same way as the enum. A numeric
            // string such as "99" also parses, because Enum.TryParse accepts numbers, and it lands
            // on the other-error key.
            if (value != null && Enum.TryParse<ProgramImportFromDeviceFailCode>(value.ToString(), out var failCodeFromString))
            {
                return GetLocalizedMessage(failCodeFromString);
            }

            // 兜底：未知或无法解析
            return GetLocalizedMessage(ProgramImportFromDeviceFailCode.OtherFail);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 该转换器不支持反向转换
            return value;
        }
    }
}
