/*
 * Wraps one RunRecordItem as a row for display and turns it into time, type, content, result and
 * source texts through RunRecordDisplayTextConverter. The content text and the parse-error flag
 * are computed lazily on the first read of Type, Value or Result and then cached. The type and
 * result texts are recomputed on each read. A parse error, from either the content or the type,
 * swaps the type and result texts for error resource strings.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Log.Model;
using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 运行记录展示项。
    /// </summary>
    public class RunRecordDisplayItem : ViewModelBase
    {
        private readonly RunRecordItem _record;
        private bool _isParseError;
        /// <summary>
        /// Guards the cache in EnsureInitialized; only InvalidateLocalizedDisplay clears it.
        /// </summary>
        private bool _valueTextInitialized;
        private string _valueText = string.Empty;

        /// <summary>
        /// 从 RunRecordItem 构造展示项。
        /// </summary>
        public RunRecordDisplayItem(RunRecordItem record)
        {
            _record = record ?? throw new System.ArgumentNullException(nameof(record));
        }

        /// <summary>
        /// 原始记录。
        /// </summary>
        public RunRecordItem Record => _record;

        /// <summary>
        /// 运行时间。
        /// </summary>
        public string CurrentTime => _record.CurrentTime ?? string.Empty;

        /// <summary>
        /// 类型。
        /// </summary>
        public string Type
        {
            get
            {
                EnsureInitialized();
                if (_isParseError)
                    return ResourceDictionaryManager.GetResource("RunRecord_ParseError_Type", RunRecordDisplayTextConverter.ParseErrorText);
                return RunRecordDisplayTextConverter.GetTypeDisplayText(_record);
            }
        }

        /// <summary>
        /// 内容。
        /// </summary>
        public string Value
        {
            get
            {
                EnsureInitialized();
                return _valueText;
            }
        }

        /// <summary>
        /// 结果。
        /// </summary>
        public string Result
        {
            get
            {
                EnsureInitialized();
                if (_isParseError)
                    return ResourceDictionaryManager.GetResource("RunRecord_Unparseable_Result", "--");
                return RunRecordDisplayTextConverter.GetResultDisplayText(_record);
            }
        }

        /// <summary>
        /// 操作来源。
        /// </summary>
        public string OperatorSource => RunRecordDisplayTextConverter.GetOperatorSourceDisplayText(_record);

        /// <summary>
        /// 是否解析错误。
        /// </summary>
        public bool IsParseError
        {
            // Reading this does not call EnsureInitialized, so it stays false until Type, Value or
            // Result is first read, unless it is set here. The next initialization overwrites any
            // value set through the setter.
            get => _isParseError;
            set => SetProperty(ref _isParseError, value);
        }

        private void EnsureInitialized()
        {
            if (_valueTextInitialized)
                return;
            var (value, hasParseError) = RunRecordDisplayTextConverter.GetContentDisplayTextWithParseError(_record);
            _valueText = value;
            _isParseError = hasParseError ||
                            RunRecordDisplayTextConverter.IsTypeParseError(_record);
            _valueTextInitialized = true;
            // Announced here because the field is written directly rather than through the
            // IsParseError setter.
            RaisePropertyChanged(nameof(IsParseError));
        }

        public void InvalidateLocalizedDisplay()
        {
            // Drops the cached content, recomputes it at once and notifies every text property, so
            // bound views re-read texts that depend on the current resources.
            _valueTextInitialized = false;
            _valueText = string.Empty;
            EnsureInitialized();
            RaisePropertyChanged(nameof(Type));
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(Result));
            RaisePropertyChanged(nameof(OperatorSource));
            RaisePropertyChanged(nameof(IsParseError));
        }
    }
}
