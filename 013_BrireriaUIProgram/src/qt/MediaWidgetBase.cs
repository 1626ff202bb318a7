/*
 * Drives one native preview widget through Cdecl imports from apppreviewcore.dll, and also handles
 * play-duration callbacks for widget data. Subclasses supply the native handle through GetId, and
 * the instance setters forward position, size, z-order, border, colour, background music, drag,
 * visibility and snapshot requests to the matching native function. Text and model arguments are
 * turned into JSON or plain text by ModelToJson, copied to a native buffer by StringToIntPtr,
 * passed to the import and freed right after the call. The static UpdateWidgetDuration resolves a
 * callback Id to WidgetData and a preview, checks the callback type against the display type from
 * GetWidgetDisplayType, drops stale Word durations, then writes the new duration to both the data
 * and the preview.
 */
using Newtonsoft.Json;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models;
using System;
using System.Runtime.InteropServices;
using Brireria.Base.Utils.Helper;
using Microsoft.Office.Interop.Excel;
using System.Runtime.ConstrainedExecution;

namespace Brireria.UI.Program.qt
{
    /// <summary>
    /// Subclasses must implement GetId; every wrapper below passes that handle as the first native
    /// argument, so it has to be valid before any setter is called.
    /// </summary>
    public abstract class MediaWidgetBase
    {
        /// <summary>
        /// Imports return a native status code; GrabWidgetImage and SetWidgetVisible treat 0 as
        /// success, while the other wrappers hand the code back or drop it.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetX(nint Id, float x);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetY(nint Id, float y);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetZ(nint Id, int z);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetWidth(nint Id, float width);     

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetHeight(nint Id, float height);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static nint selectWidgetBorder(nint Id, bool select);

        /// <summary>
        /// Receives the value SetWidgetDuration derives from milliseconds, not the raw callback
        /// duration.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static nint setWidgetInterval(nint Id, int second);

        // setWidgetDragEnable
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private extern static int setWidgetDragEnable(nint Id, bool enable);

        /// <summary>
        /// borderPath is a native string buffer that SetWidgetBorderTypeImpl allocates before the
        /// call and frees after it.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderType(nint containerId, int type, nint borderPath);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderWidth(nint containerId, int width);//设置边框宽度

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderDirection(nint containerId, int direction);

        /// <summary>
        /// The colour argument is a pointer to the native copy of the caller's string, made and
        /// freed by ConvertJsonAndExecute.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderBackColor(nint containerId, nint color);//设置背景颜色

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderGraColor(nint containerId, nint color);//设置渐变颜色

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetContainerEnable(nint Id, bool enable);//设置区域播放

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBorderScrollSpeed(nint containerId, int speed);//设置滚动速度

        /// <summary>
        /// info points to the JSON of an AudioListData, or to an empty string when the list has no
        /// entries; see SetWidgetBackMusicImpl.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBackMusic(nint containerId, nint info);

        /// <summary>
        /// Receives milliseconds; SetWidgetBackMusicDurationImpl multiplies the caller's value by
        /// 1000 before passing it.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetBackMusicDuration(nint containerId, int duration);

        /// <summary>
        /// path is a native buffer owned by GrabWidgetImage, which frees it once this call returns.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int grabWidgetImage(nint id, nint path, bool autoUpdate);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected extern static int setWidgetVisible(nint id, bool autoUpdate);

        /// <summary>
        /// Delegates to AbsWidgetMetadata.GetPreviewSpeedByPix; SetWidgetBorderScrollSpeedImpl
        /// always passes false for speedByPixelEnable.
        /// </summary>
        public int GetSpeedByPix(bool speedByPixelEnable, int speed)
        {
            return AbsWidgetMetadata.GetPreviewSpeedByPix(speedByPixelEnable, speed);
        }
        public abstract nint GetId();
        /// <summary>
        /// Re-reads GetId on every access, so a subclass that changes its handle is picked up by
        /// the next native call.
        /// </summary>
        private nint Id { get { return GetId(); } }


        /// <summary>
        /// 获取媒体的显示类型（用于判断播放时长回调的匹配）
        /// </summary>
        /// <param name="widgetData">媒体数据</param>
        /// <returns>媒体的显示类型，如果无法确定则返回 null</returns>
        public static Brireria.Core.Program.Models.Enums.SwitchingType? GetWidgetDisplayType(Core.Program.Model.Data.WidgetData widgetData)
        {
            // Null data or an empty Type string means no display type can be found; the caller
            // then skips the update.
            if (widgetData == null || string.IsNullOrEmpty(widgetData.Type))
                return null;

            try
            {
                // Type must name a MediaTypeEnum member; an unparsable string returns null here
                // rather than falling to the STATIC default.
                if (!Enum.TryParse<Core.Program.Models.Enums.MediaTypeEnum>(widgetData.Type, out var mediaType))
                    return null;

                // Each known text-like type reads its own metadata model; if that metadata or its
                // display style is missing the case breaks out and the method ends with null.
                switch (mediaType)
                {
                    case Core.Program.Models.Enums.MediaTypeEnum.RICH_TEXT:
                        var richTextInfo = widgetData.GetMetadata<Core.Program.Models.JsonModel.RichText.RichTextInfo>();
                        if (richTextInfo?.Content?.DisplayStyle != null)
                            return richTextInfo.Content.DisplayStyle.Type;
                        break;

                    case Core.Program.Models.Enums.MediaTypeEnum.COLORFUL_TEXT:
                        var colorfulTextInfo = widgetData.GetMetadata<Core.Program.Models.JsonModel.ColorfulText.ColorfulTextMediaInfo>();
                        if (colorfulTextInfo != null)
                            return colorfulTextInfo.Type;
                        break;

                    case Core.Program.Models.Enums.MediaTypeEnum.TABLE:
                        var tableInfo = widgetData.GetMetadata<Core.Program.Models.JsonModel.Table.TableInfo>();
                        if (tableInfo?.Content?.DisplayStyle != null)
                            return tableInfo.Content.DisplayStyle.Type;
                        break;

                    case Core.Program.Models.Enums.MediaTypeEnum.RT_MEDIA:
                        var realTimeMediaInfo = widgetData.GetMetadata<Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia.RealTimeMediaInfo>();
                        if (realTimeMediaInfo?.DisplayStyle != null)
                            return realTimeMediaInfo.DisplayStyle.Type;
                        break;

                    // Office metadata carries its display type directly on OfficeData.Type, with
                    // no DisplayStyle level.
                    case Core.Program.Models.Enums.MediaTypeEnum.OfficeControl:
                        var officeData = widgetData.GetMetadata<Core.Program.Models.JsonModel.Office.OfficeData>();
                        if (officeData != null)
                            return officeData.Type;
                        break;

                    case Core.Program.Models.Enums.MediaTypeEnum.SIMPLE_WEATHER:
                        var weatherMediaInfo = widgetData.GetMetadata<Core.Program.Models.JsonModel.WeatherMedia.WeatherMediaInfo>();
                        // Weather media has no SwitchingType of its own; MoveType NONE maps to
                        // STATIC and every other MoveType maps to SCROLL.
                        if (weatherMediaInfo?.Effects != null)
                        {
                            // WeatherMedia 根据 MoveType 判断显示类型
                            if (weatherMediaInfo.Effects.MoveType == Core.Program.Models.Enums.MoveType.NONE)
                                return Core.Program.Models.Enums.SwitchingType.STATIC;
                            else
                                return Core.Program.Models.Enums.SwitchingType.SCROLL;
                        }
                        break;

                    // A media type that parses but has no case here gets STATIC, which neither
                    // callback type accepts, so its duration is never updated.
                    default:
                        // 其他媒体类型（图片、视频、GIF、音频等）按静止显示处理
                        return Core.Program.Models.Enums.SwitchingType.STATIC;
                }
            }
            catch (Exception ex)
            {
                // Metadata parsing errors are logged and swallowed, so callers see the same null
                // as for unknown data.
                Base.Log.NLogHelper.LogError($"播放时长回调：获取媒体显示类型失败，ID: {widgetData.Uuid}", ex);
            }

            return null;
        }

        public static Core.Program.Model.Data.WidgetData UpdateWidgetDuration(DurationCallbackData callbackData)
        {
            try
            {
                // The Id may be either a preview ID or a WidgetData UUID; an empty one cannot
                // match either lookup.
                if (string.IsNullOrEmpty(callbackData.Id))
                {
                    Base.Log.NLogHelper.LogWarn($"播放时长回调：媒体 ID 为空");
                    return null;
                }

                // 通过媒体预览组件获取媒体数据
                Core.Program.Model.Data.WidgetData widgetData = null;
                WidgetPreviewBase widgetPreviewBase = null;
                
                // 首先尝试通过预览组件 ID 获取
                var widgetPreview = PreviewManager.Instance.GetWidgetPreviewById(callbackData.Id);
                // First lookup treats the Id as a preview ID; a container preview is found but
                // ignored, leaving widgetData null so the UUID lookup below runs.
                if (widgetPreview != null)
                {
                    // 只处理媒体预览组件（WidgetPreviewBase），不处理容器预览组件（ContainerPreview）
                    if (widgetPreview is WidgetPreviewBase mediaPreview)
                    {
                        widgetData = mediaPreview.GetWidgetData();
                        widgetPreviewBase = mediaPreview;
                        Base.Log.NLogHelper.LogDebug($"播放时长回调：通过预览 ID {callbackData.Id} 找到组件预览，获取到 WidgetData UUID: {widgetData?.Uuid}");
                    }
                    else
                    {
                        Base.Log.NLogHelper.LogDebug($"播放时长回调：通过预览 ID {callbackData.Id} 找到的是容器预览（ContainerPreview），不是组件预览，跳过");
                    }
                }
                
                // 如果通过预览组件 ID 没找到，尝试通过 UUID 直接查找（兼容旧代码）
                if (widgetData == null)
                {
                    // Second lookup treats the same Id as a UUID; if it matches, the preview is
                    // then searched by that UUID and may still be missing.
                    widgetData = Helper.WidgetDataManager.Instance.GetWidgetData(callbackData.Id);
                    if (widgetData != null)
                    {
                        // 找到了 WidgetData，说明 callbackData.Id 是 UUID，需要找到对应的预览组件
                        Base.Log.NLogHelper.LogDebug($"播放时长回调：通过 UUID {callbackData.Id} 找到 WidgetData，UUID: {widgetData.Uuid}");
                        widgetPreviewBase = PreviewManager.Instance.GetWidgetPreview(callbackData.Id);
                        if (widgetPreviewBase == null)
                        {
                            Base.Log.NLogHelper.LogDebug($"播放时长回调：通过 UUID {callbackData.Id} 找到 WidgetData，但未找到对应的预览组件");
                        }
                    }
                }
                
                if (widgetData == null)
                {
                    Base.Log.NLogHelper.LogWarn($"播放时长回调：未找到媒体 ID 为 {callbackData.Id} 的组件（已尝试预览 ID 和 UUID 两种方式）");
                    return null;
                }

                // 根据媒体类型判断应该使用的回调类型
                // 查找匹配的 WidgetPreviewBase 进行更新
                // 通过媒体数据判断媒体的显示类型
                var widgetDisplayType = GetWidgetDisplayType(widgetData);
                bool shouldUpdate = false;
                string typeName = "未知";
                
                if (!widgetDisplayType.HasValue)
                {
                    Base.Log.NLogHelper.LogWarn($"播放时长回调：无法确定媒体 {callbackData.Id} 的显示类型，跳过更新");
                    return null;
                }
                
                // Type 0 is accepted only for PAGE_SWITCH and PAGE_SWITCH_TABLE media, type 1 only
                // for SCROLL and SCROLL_TABLE; for example a SCROLL widget receiving type 0 is
                // skipped with a debug log.
                switch (callbackData.Type)
                {
                    case 0: // 回调类型 0：翻页结束时的播放时长/滚动时，每播放完一页图片/文字后的播放时长（仅限翻页和滚动媒体）
                        typeName = "翻页";
                        shouldUpdate = widgetDisplayType == Core.Program.Models.Enums.SwitchingType.PAGE_SWITCH 
                            || widgetDisplayType == Core.Program.Models.Enums.SwitchingType.PAGE_SWITCH_TABLE;
                        break;
                    case 1: // 回调类型 1：滚动结束时的播放时长（仅限滚动媒体）
                        typeName = "滚动";
                        shouldUpdate = widgetDisplayType == Core.Program.Models.Enums.SwitchingType.SCROLL 
                            || widgetDisplayType == Core.Program.Models.Enums.SwitchingType.SCROLL_TABLE;
                        break;
                    default:
                        Base.Log.NLogHelper.LogWarn($"播放时长回调：未知的回调类型 {callbackData.Type}，跳过更新");
                        return null;
                }

                // A mismatch is normal, because both callback types may arrive for one widget and
                // only the one matching its display type is applied.
                if (!shouldUpdate)
                {
                    Base.Log.NLogHelper.LogDebug($"播放时长回调：媒体 {callbackData.Id} 的显示类型为 {widgetDisplayType}，回调类型为 {typeName}，类型不匹配，跳过更新");
                    return null;
                }

                // Runs after the type check so that only a callback that would otherwise be
                // applied can be discarded as stale.
                if (ShouldIgnoreStaleWordDurationCallback(widgetData, callbackData))
                {
                    return null;
                }

                // 更新 WidgetData 的 Duration
                var oldDuration = widgetData.Duration;
                // WidgetData is changed in place; the same object is returned so the caller can
                // persist it.
                widgetData.Duration = callbackData.Duration;

                Base.Log.NLogHelper.LogDebug($"播放时长回调：更新媒体 {callbackData.Id} 的播放时长，媒体显示类型: {widgetDisplayType}，回调类型: {typeName}，旧时长: {oldDuration}ms，新时长: {callbackData.Duration}ms");

                // 更新预览窗口显示的播放时长（如果还没有直接获取到）
                if (widgetPreviewBase == null)
                {
                    // When the preview was not found earlier, it is looked up again by the data's
                    // own UUID, which can differ from the callback Id if the data came from a
                    // preview lookup.
                    widgetPreviewBase = PreviewManager.Instance.GetWidgetPreview(widgetData.Uuid.ToString());
                }
                
                if (widgetPreviewBase != null)
                {
                    widgetPreviewBase.SetWidgetDuration(callbackData.Duration);
                    Base.Log.NLogHelper.LogDebug($"播放时长回调：已更新预览窗口的播放时长为 {callbackData.Duration}ms");
                }
                else
                {
                    Base.Log.NLogHelper.LogWarn($"播放时长回调：未找到媒体 UUID 为 {widgetData.Uuid} 的预览组件，无法更新预览窗口播放时长");
                }

                // 返回更新后的 WidgetData，可用于持久化
                return widgetData;
            }
            catch (Exception ex)
            {
                // Any failure during lookup or update is logged and turned into a null return, the
                // same result as a skipped update.
                Base.Log.NLogHelper.LogError($"播放时长回调：更新媒体时长失败，ID: {callbackData.Id}", ex);
            }

            return null;
        }

        private static bool ShouldIgnoreStaleWordDurationCallback(Core.Program.Model.Data.WidgetData widgetData, DurationCallbackData callbackData)
        {
            // Only Word documents stored as OfficeControl media can be stale; every other type
            // returns false and is applied.
            if (widgetData.Type != Core.Program.Models.Enums.MediaTypeEnum.OfficeControl.ToString())
            {
                return false;
            }

            var officeData = widgetData.GetMetadata<Core.Program.Models.JsonModel.Office.OfficeData>();
            if (officeData == null || officeData.OfficeType != Core.Program.Models.Enums.OfficeDataType.Word)
            {
                return false;
            }

            // Expected total is one page duration times the number of page images; with
            // OnePageDuration 5000 and 3 images the total is 15000.
            var pageCount = officeData.ImagePaths?.Count ?? 0;
            var totalWordDuration = officeData.OnePageDuration * pageCount;
            // A callback matching that total is accepted and any other value is ignored; with no
            // images or a zero page duration the total is 0 and nothing is ignored.
            if (totalWordDuration <= 0 || callbackData.Duration == totalWordDuration)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Values of 1000 or more are divided by 1000 with truncation, smaller values pass
        /// unchanged: 2500 becomes 2, while 500 stays 500.
        /// </summary>
        public void SetWidgetDuration(long millisecond)
        {
            // 将毫秒转换为秒
            var seconds = millisecond >= 1000 ? (int)(millisecond / 1000) : (int)millisecond;
            setWidgetInterval(Id, seconds);
        }
        public void SetWidgetZ(int z)
        {
            setWidgetZ(Id, z);
        }
        public void SetWidgetWidth(float width)
        {
            setWidgetWidth(Id, width);
        }
        public void SetWidgetHeight(float height)
        {
            setWidgetHeight(Id, height);
        }
        public void SetWidgetX(float x)
        {
            setWidgetX(Id,x);
        }
        public void SetWidgetY(float y)
        {
            setWidgetY(Id,y);
        }

        /// <summary>
        /// Virtual so subclasses that wrap several native widgets can mark a different one.
        /// </summary>
        public virtual void SetWidgetSelect(bool select)
        {
            selectWidgetBorder(Id, select);
        }
        public virtual int SetWidgetBorderType(int type, string path)
        {
            return SetWidgetBorderTypeImpl(Id, type, path);
        }
        /// <summary>
        /// Border types above 5 are all sent as 102, so 6 and 9 both reach the native call as 102;
        /// types up to 5, including negatives, pass unchanged.
        /// </summary>
        protected int SetWidgetBorderTypeImpl(nint id, int type, string path)
        {
            if (type > 5)
            {
                type = 102;
            }
            // The native copy of path is freed right after setWidgetBorderType returns, so the
            // native side must not keep the pointer.
            var strBorderPathId = StringToIntPtr(path);
            var fc = setWidgetBorderType(id, type, strBorderPathId);
            Marshal.FreeHGlobal(strBorderPathId);
            return fc;
        }
        public virtual int SetWidgetBorderWidth(int width)
        {
            return setWidgetBorderWidth(Id, width);
        }

        /// <summary>
        /// Both colour setters pass the string through unchanged, because ModelToJson returns
        /// string input as-is instead of serializing it.
        /// </summary>
        public virtual int SetWidgetBorderBackColor(string color)
        {
            return ConvertJsonAndExecute(color, setWidgetBorderBackColor);
        }
        public virtual int SetWidgetBorderGraColor(string color)
        {
            return ConvertStringAndExecute(Id, color, setWidgetBorderGraColor);
        }
        public virtual int SetWidgetBorderScrollSpeed(int speed)
        {
            return SetWidgetBorderScrollSpeedImpl(Id, speed);
        }
        /// <summary>
        /// Protected Impl forms take an explicit handle so subclasses can apply the same conversion
        /// to another native widget.
        /// </summary>
        protected int SetWidgetBorderScrollSpeedImpl(nint id, int speed)
        {
            speed = GetSpeedByPix(false, speed);
            var fc = setWidgetBorderScrollSpeed(id, speed);
            return fc;
        }

        public  virtual int SetWidgetBackMusic(AudioListData audioListData)
        {
           int res = SetWidgetBackMusicImpl(GetId(), audioListData);           
            return res;
        }
        protected virtual int SetWidgetBackMusicImpl(nint idPtr,  AudioListData audioListData)
        {
           
            // An empty list sends an empty string, which ModelToJson keeps as non-null, so the
            // native call still runs and receives the empty text.
            if (audioListData.audioList.Count == 0)
            {
                return ConvertStringAndExecute(idPtr, "", setWidgetBackMusic);
            }
            else
            {
                return ConvertJsonAndExecute(idPtr, audioListData, setWidgetBackMusic);
            }
        }

        public virtual int SetWidgetBackMusicDuration(long duration)
        {
            return SetWidgetBackMusicDurationImpl(Id, duration);
        }
        /// <summary>
        /// Callers give seconds; for example 15 becomes 15000 before the int cast.
        /// </summary>
        protected int SetWidgetBackMusicDurationImpl(nint  idPtr, long duration)
        {
            
            return setWidgetBackMusicDuration(idPtr, (int)(duration * 1000)); // duration 给到 QML 是单位 ms
        }

        public virtual int SetWidgetBorderDirection(int direction)
        {
            return setWidgetBorderDirection(Id, direction);
        }

        /// <summary>
        /// Shared path for all JSON and text arguments: serialize, copy to a native buffer, call
        /// func with the handle and buffer, then free the buffer.
        /// </summary>
        protected R ConvertJsonAndExecute<T, R>(nint idPtr,T data, System.Func<nint, nint, R> func)
        {
            string dataJson = ModelToJson<T>(data);
            // Null data skips the native call entirely and yields default(R), which is 0 for the
            // int-returning setters.
            if (dataJson == null) return default(R);
            // This second replace runs after the one in ModelToJson, so a run of eight backslashes
            // becomes four in that method and two here.
            dataJson = dataJson?.Replace("\\\\\\\\", "\\\\");
            var colorPtr = StringToIntPtr(dataJson);
            var fc = func(idPtr, colorPtr);
            Marshal.FreeHGlobal(colorPtr);
            return fc;
        }

        /// <summary>
        /// Returns null only for null input, which ConvertJsonAndExecute reads as a signal to skip
        /// the native call.
        /// </summary>
        protected string ModelToJson<T>(T data)
        {
            if (data == null) return null;
            string dataJson = "";

            // Non-string models are serialized with Formatting.None by iJsonConvert; strings are
            // not re-encoded, so no extra quotes are added around them.
            if (typeof(T) != typeof(string))
            {
                dataJson = Base.Utils.Helper.iJsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
            }
            else
            {
                dataJson = data as string;
            }
            dataJson = dataJson?.Replace("\\\\\\\\", "\\\\");
            return dataJson;
        }

        /// <summary>
        /// String form of ConvertJsonAndExecute; since ModelToJson leaves strings as they are, the
        /// text reaches the native side unchanged apart from the backslash replacement.
        /// </summary>
        protected R ConvertStringAndExecute<R>(nint idPtr,string data, System.Func<nint, nint, R> func)
        {
            return ConvertJsonAndExecute(idPtr,data, func);
        }

        /// <summary>
        /// Overloads without a handle use GetId, so subclass calls target the widget's own native
        /// handle.
        /// </summary>
        protected R ConvertJsonAndExecute<T, R>(T data, System.Func<nint, nint, R> func)
        {
            return ConvertJsonAndExecute(GetId(), data, func);
        }
        protected R ConvertStringAndExecute<R>(string data, System.Func<nint, nint, R> func)
        {
            return ConvertStringAndExecute(GetId(), data, func);
        }

        public virtual int SetWidgetDragEnable(bool enable)
        {
           return setWidgetDragEnable(Id, enable);
        }
        /// <summary>
        /// Returns true only when the native call reports 0; the path buffer is freed whatever the
        /// result.
        /// </summary>
        public bool GrabWidgetImage(string path,bool autoUpdate = false)
        {
            var pathPtr = StringToIntPtr(path);
            var fc = grabWidgetImage(Id, pathPtr, autoUpdate);
            Marshal.FreeHGlobal(pathPtr);
            return fc == 0;
        }

       /// <summary>
       /// Returns a native buffer from RtPreviewDll.StringToGlobalUtf8; every caller in this class
       /// releases it with Marshal.FreeHGlobal after the native call.
       /// </summary>
       protected static nint StringToIntPtr(string source)
        {
            return RtPreviewDll.StringToGlobalUtf8(source);
        }

        /// <summary>
        /// Returns true only when the native call reports 0.
        /// </summary>
        public bool SetWidgetVisible(bool visible)
        {
            var fc = setWidgetVisible(Id, visible);
            return fc == 0;
        }

        /// <summary>
        /// NaN gives 0 and a null value also gives 0; other values are rounded by Convert.ToInt32
        /// to the nearest integer, with halves going to the even one, so 2.5 gives 2 and 3.5 gives
        /// 4, and values outside the int range throw OverflowException.
        /// </summary>
        protected int ToInt32(double? value)
        {
            return Convert.ToInt32(double.IsNaN(value.GetValueOrDefault()) ? 0 : value);
        }
    }

}
