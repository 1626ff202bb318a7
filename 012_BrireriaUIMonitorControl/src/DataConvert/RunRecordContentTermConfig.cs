/*
 * Maps a run-record item, keyed by its Type, Action, Detail and SubAction numbers, to an ordered
 * list of term specs that describe how its content text is assembled. BuildConfig fills a
 * dictionary once through Add and the T, V and F helpers, and the result becomes the static Config
 * table when the class is first used. TryGetTermSpecs pulls the four numbers from a record,
 * substitutes 0 for a missing SubAction and looks up the tuple. IsConfigured wraps that lookup as
 * a yes/no check. Each TermSpec is a term key, a value slot naming which value fills it, or a
 * format term that carries both.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Brireria.Core.Device.Log.Model;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// A term has IsValueSlot false and a TermKey. A value slot has IsValueSlot true and an
    /// optional ValueSlotKey. A format term sets IsFormatTerm and carries both keys. Nothing here
    /// enforces these combinations, so entries are built through T, V and F.
    /// </summary>
    internal readonly record struct TermSpec(
        bool IsValueSlot,
        string? TermKey = null,
        string? ValueSlotKey = null,
        bool IsFormatTerm = false);

    internal static class RunRecordContentTermConfig
    {
        /// <summary>
        /// Built once by the static initializer. The tuple order (Type, Action, Detail, SubAction)
        /// must match the argument order of Add and the tuple built in TryGetTermSpecs.
        /// </summary>
        private static readonly IReadOnlyDictionary<(int Type, int Action, int Detail, int SubAction), ImmutableArray<TermSpec>> Config = BuildConfig();

        public static bool TryGetTermSpecs(RunRecordItem? record, out ImmutableArray<TermSpec> specs)
        {
            // A null record fails this pattern, as does any of Type, Action or Detail that holds
            // no int value, and the method then reports false.
            if (record is
                {
                    Type: int type,
                    Action: int action,
                    Detail: int detail,
                    SubAction: var subAction,
                })
            {
                // A null SubAction becomes 0, and every shown entry uses a SubAction from 3000 to
                // 3003, so such a record never finds a match. Example: Type 103, Action 10, Detail
                // 4003, SubAction 3002 gives the AutoControl term followed by the
                // TaskCountOrBrightness slot.
                var key = (type, action, detail, subAction ?? 0);
                return Config.TryGetValue(key, out specs);
            }

            // specs is left as a default ImmutableArray, whose IsDefault is true, so callers must
            // check the return value before reading it.
            specs = default;
            return false;
        }

        /// <summary>
        /// Discards the specs and returns only whether the four-number key is present; a null
        /// record gives false.
        /// </summary>
        public static bool IsConfigured(RunRecordItem record)
            => TryGetTermSpecs(record, out _);

        private static void Add(
            Dictionary<(int Type, int Action, int Detail, int SubAction), ImmutableArray<TermSpec>> dictionary,
            int type, int action, int detail, int subAction, params TermSpec[] specs)
        {
            // The indexer overwrites rather than throwing, so a later Add with the same four
            // numbers replaces the earlier entry. The order of Add calls in BuildConfig therefore
            // decides which specs are kept.
            dictionary[(type, action, detail, subAction)] = specs.ToImmutableArray();
        }

        /// <summary>
        /// Plain term: only TermKey is set, with no value attached.
        /// </summary>
        private static TermSpec T(string key) => new(IsValueSlot: false, TermKey: key);
        /// <summary>
        /// Value slot: ValueSlotKey names the value, and it stays null when no argument is given.
        /// </summary>
        private static TermSpec V(string? slotKey = null) => new(IsValueSlot: true, ValueSlotKey: slotKey);
        /// <summary>
        /// Format term: TermKey plus the ValueSlotKey of the value combined into it, with
        /// IsValueSlot false.
        /// </summary>
        private static TermSpec F(string termKey, string valueSlotKey) => new(IsValueSlot: false, TermKey: termKey, ValueSlotKey: valueSlotKey, IsFormatTerm: true);

        private static IReadOnlyDictionary<(int Type, int Action, int Detail, int SubAction), ImmutableArray<TermSpec>> BuildConfig()
        {
            // Filled as a mutable dictionary here and copied to an immutable one at the end.
            var dictionary = new Dictionary<(int Type, int Action, int Detail, int SubAction), ImmutableArray<TermSpec>>();

            // 设备设置
            Add(dictionary, 100, 10, 1000, 3000, T("RunRecord_Term_ModifyName"));
            Add(dictionary, 100, 10, 1001, 3000, T("RunRecord_Term_ModifyLoginPassword"));
            Add(dictionary, 100, 10, 1002, 3000, T("RunRecord_Term_ModifyScreenResolution"));

            // 投屏
            Add(dictionary, 101, 10, 2000, 3000, T("RunRecord_Term_ScreenCast"));
            Add(dictionary, 101, 10, 2001, 3000, T("RunRecord_Term_MirrorControl"));

            // 比例和尺寸
            Add(dictionary, 102, 10, 3000, 3000, T("RunRecord_Term_ManualControl"), V("Source"));
            // In the shown entries, Action 10 and Action 15 rows with the same Detail and
            // SubAction differ in their slot. The Action 10 row uses TaskCount, while the Action
            // 15 row names a concrete value such as Source.
            Add(dictionary, 102, 10, 3000, 3001, T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 102, 15, 3000, 3001, T("RunRecord_Term_TimingControl"), V("Source"));
            Add(dictionary, 102, 10, 3001, 3000, T("RunRecord_Term_InnerSourceResolution"), V("Resolution"));
            Add(dictionary, 102, 10, 3002, 3000, T("RunRecord_Term_InputSourceResolution"), V("Resolution"));
            // A single format term: the OpenClose value is combined into the term itself rather
            // than appended as a separate slot.
            Add(dictionary, 102, 10, 3003, 3000, F("RunRecord_Term_ScaleWithOpenClose", "OpenClose"));

            // 屏幕控制
            Add(dictionary, 103, 10, 4000, 3000, T("RunRecord_Term_ManualControl"), V("ScreenState"));
            Add(dictionary, 103, 10, 4001, 3000, T("RunRecord_Term_ManualControl"), V("ScreenState"));
            Add(dictionary, 103, 10, 4000, 3001, T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 103, 15, 4000, 3001, T("RunRecord_Term_TimingControl"), V("ScreenState"));
            // Both specs here are terms, so this key carries no value slot.
            Add(dictionary, 103, 10, 4002, 3000, T("RunRecord_Term_ManualControl"), T("RunRecord_Term_Freeze"));
            Add(dictionary, 103, 10, 4003, 3000, T("RunRecord_Term_ManualControl"), V("Brightness"));
            Add(dictionary, 103, 10, 4003, 3001, T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 103, 15, 4003, 3001, T("RunRecord_Term_TimingControl"), V("Brightness"));
            Add(dictionary, 103, 10, 4003, 3002, T("RunRecord_Term_AutoControl"), V("TaskCountOrBrightness"));
            Add(dictionary, 103, 15, 4003, 3002, T("RunRecord_Term_AutoControl"), V("Brightness"));
            Add(dictionary, 103, 10, 4005, 3000, T("RunRecord_Term_ManualControl"), V("Volume"));
            Add(dictionary, 103, 10, 4004, 3000, T("RunRecord_Term_ManualControl"), V("ColorTemp"));
            Add(dictionary, 112, 10, 4003, 3000, T("RunRecord_Term_ManualControl"), V("Brightness"));
            Add(dictionary, 112, 10, 4003, 3001, T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 112, 15, 4003, 3001, T("RunRecord_Term_TimingControl"), V("Brightness"));
            Add(dictionary, 112, 10, 4003, 3002, T("RunRecord_Term_AutoControl"), V("TaskCountOrBrightness"));
            Add(dictionary, 112, 15, 4003, 3002, T("RunRecord_Term_AutoControl"), V("Brightness"));
            Add(dictionary, 113, 10, 4004, 3000, T("RunRecord_Term_ManualControl"), V("ColorTemp"));
            Add(dictionary, 114, 10, 4005, 3000, T("RunRecord_Term_ManualControl"), V("Volume"));

            // 开屏和关屏 / 电源管理
            Add(dictionary, 104, 10, 5000, 3000, T("RunRecord_Term_ScreenPower"), T("RunRecord_Term_ManualControl"), T("RunRecord_Term_ImmediateReboot"));
            Add(dictionary, 104, 10, 5001, 3001, T("RunRecord_Term_ScreenPower"), T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 104, 15, 5001, 3001, T("RunRecord_Term_ScreenPower"), T("RunRecord_Term_TimingControl"), T("RunRecord_Term_ScheduledReboot"));
            // A spec list may start with a value slot, here PowerLabel, ahead of the terms.
            Add(dictionary, 104, 10, 5004, 3001, V("PowerLabel"), T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 104, 10, 5002, 3000, V("PowerLabel"), T("RunRecord_Term_ManualControl"), V("PowerStatus"));
            Add(dictionary, 104, 10, 5002, 3001, V("PowerLabel"), T("RunRecord_Term_TimingControl"), V("TaskCount"));
            Add(dictionary, 104, 10, 5003, 3001, V("PowerLabel"), T("RunRecord_Term_TimingControl"), V("PowerTaskOrStop"));
            Add(dictionary, 104, 10, 5003, 3000, V("PowerLabel"), T("RunRecord_Term_ManualControl"), V("PowerStatus5003Manual"));
            Add(dictionary, 104, 15, 5002, 3001, V("PowerLabel"), T("RunRecord_Term_TimingControl"), V("PowerOpenClose"));
            Add(dictionary, 104, 15, 5003, 3001, V("PowerLabel"), T("RunRecord_Term_TimingControl"), V("PowerOpenClose"));

            // 时间同步
            Add(dictionary, 105, 10, 6000, 3000, T("RunRecord_Term_TimeConfig"), T("RunRecord_Term_ManualTimeSync"));
            Add(dictionary, 105, 10, 6001, 3000, T("RunRecord_Term_TimeConfig"), T("RunRecord_Term_NTPTimeSync"));
            Add(dictionary, 105, 10, 6002, 3000, T("RunRecord_Term_TimeConfig"), T("RunRecord_Term_LoraTimeSync"));
            Add(dictionary, 105, 10, 6003, 3000, T("RunRecord_Term_TimeConfig"), T("RunRecord_Term_GPSTimeSync"));
            Add(dictionary, 105, 10, 6004, 3000, T("RunRecord_Term_AsReferenceDevice"), T("RunRecord_Term_NTPTimeSync"));
            Add(dictionary, 105, 10, 6005, 3000, V("OpenClose"), T("RunRecord_Term_SyncPlay"));
            Add(dictionary, 105, 10, 6006, 3000, T("RunRecord_Term_AsReferenceDevice"), T("RunRecord_Term_LoraTimeSync"));
            Add(dictionary, 111, 10, 12001, 3000, T("RunRecord_Term_TimeConfig"), T("RunRecord_Term_LoraTimeSync"));

            // 网络设置
            Add(dictionary, 106, 10, 7000, 3000, T("RunRecord_Term_WiredNetwork"), T("RunRecord_Term_StaticIP"));
            Add(dictionary, 106, 10, 7001, 3000, T("RunRecord_Term_WiredNetwork"), T("RunRecord_Term_DynamicIP"));
            // One value slot alone, with no term key.
            Add(dictionary, 106, 10, 7002, 3000, V("Wifi"));
            Add(dictionary, 106, 10, 7003, 3000, F("RunRecord_Term_APHotspotWithOpenClose", "OpenClose"));
            // Action 11 rows pair with SubAction 3003, which no other Action uses in this table.
            Add(dictionary, 106, 11, 7002, 3003, T("RunRecord_Term_NetworkDetect"), T("RunRecord_Term_WiredNetwork"));
            Add(dictionary, 106, 11, 7004, 3003, T("RunRecord_Term_NetworkDetect"), V("NetworkType"));

            // 节目管理
            Add(dictionary, 107, 12, 8001, 3000, F("RunRecord_Term_Play", "PlayName"));
            Add(dictionary, 107, 13, 8001, 3000, F("RunRecord_Term_Delete", "PlayName"));
            Add(dictionary, 107, 12, 8002, 3000, F("RunRecord_Term_PlaySchedule", "ScheduleName"));
            Add(dictionary, 107, 13, 8002, 3000, F("RunRecord_Term_DeleteSchedule", "ScheduleName"));
            Add(dictionary, 107, 16, 8001, 3000, F("RunRecord_Term_PausePlay", "PlayName"));
            Add(dictionary, 107, 16, 8002, 3000, F("RunRecord_Term_PausePlay", "ScheduleName"));
            Add(dictionary, 107, 17, 8001, 3000, F("RunRecord_Term_StopPlay", "PlayName"));
            Add(dictionary, 107, 17, 8002, 3000, F("RunRecord_Term_StopPlay", "ScheduleName"));
            // Format terms and plain terms may be mixed: the Play format term comes first, then a
            // separate term.
            Add(dictionary, 107, 12, 8013, 3000, F("RunRecord_Term_Play", "PlayName"), T("RunRecord_Term_CopyPlay"));
            Add(dictionary, 107, 12, 8014, 3000, F("RunRecord_Term_Play", "PlayName"), T("RunRecord_Term_InsertPlay"));
            Add(dictionary, 107, 14, 8003, 3000, T("RunRecord_Term_ClearAllMedia"));
            Add(dictionary, 107, 14, 8004, 3000, T("RunRecord_Term_ClearUnplayedMedia"));
            Add(dictionary, 107, 10, 8011, 3000, F("RunRecord_Term_ScreenRotation", "Rotation"));
            Add(dictionary, 107, 10, 8005, 3000, T("RunRecord_Term_PresetImageApply"));
            Add(dictionary, 107, 10, 8006, 3000, T("RunRecord_Term_BootLogoApply"));
            Add(dictionary, 107, 10, 8007, 3000, T("RunRecord_Term_OfflineImageApply"));
            Add(dictionary, 107, 10, 8008, 3000, T("RunRecord_Term_OpenUsbSimpleProgram"));
            Add(dictionary, 107, 12, 8008, 3000, T("RunRecord_Term_PlayUsbSimpleInterface"));
            Add(dictionary, 107, 10, 8012, 3000, T("RunRecord_Term_RenderMode"), T("RunRecord_Term_ClearPriority"), V("OpenClose"));
            Add(dictionary, 107, 10, 8009, 3000, T("RunRecord_Term_RenderMode"), T("RunRecord_Term_FluentPriority"));
            Add(dictionary, 107, 10, 8010, 3000, T("RunRecord_Term_OpenMultiScreenSplice"), V("SpliceLength"));
            Add(dictionary, 107, 10, 8010, 3000, T("RunRecord_Term_CloseMultiScreenSplice"));

            // 云平台
            Add(dictionary, 108, 10, 9000, 3000, T("RunRecord_Term_BindCloudPublish"));
            Add(dictionary, 108, 10, 9001, 3000, T("RunRecord_Term_BindCloudMonitor"));

            // 应用升级
            Add(dictionary, 109, 10, 10000, 3000, T("RunRecord_Term_OnlineUpgrade"));
            Add(dictionary, 109, 10, 10001, 3000, T("RunRecord_Term_LocalUpgrade"));
            Add(dictionary, 109, 10, 10002, 3000, T("RunRecord_Term_LocalDowngrade"));

            // 拼接
            Add(dictionary, 110, 10, 11000, 3000, T("RunRecord_Term_ScreenTopologyApply"));

            // 扩展设备
            Add(dictionary, 111, 10, 12000, 3000, T("RunRecord_Term_MultiFunctionCardApply"));
            Add(dictionary, 111, 10, 12001, 3000, T("RunRecord_Term_RfApply"));
            Add(dictionary, 111, 10, 12002, 3000, T("RunRecord_Term_SensorApply"));

            // Copying into an immutable dictionary means Config can no longer be changed after
            // construction.
            return dictionary.ToImmutableDictionary();
        }
    }
}
