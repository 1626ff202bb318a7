/*
 * Wraps one native widget container from apppreviewcore.dll and keeps its handle for later calls.
 * The constructor either asks the native side to create a container from a JSON default-content
 * string, or wraps the existing Uuid text in unmanaged memory and uses that pointer as the handle.
 * It then writes the handle into WinId and refreshes Uuid from it. For new containers only,
 * border, background music and drag settings are applied afterwards on a background task.
 * DeleteWidgetContainer, StartPreview and SetWidgetContainerEnable all pass the handle stored at
 * construction.
 */
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.Enums;
using System.Text.Json;

namespace Brireria.UI.Program.qt
{
    public class ContainerPreview : MediaWidgetBase
    {
        public WidgetContainerData _containerData;
        private readonly nint _containerId;
       

        [DllImport("apppreviewcore.dll", EntryPoint = "createWidgetContainer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint createWidgetContainer(nint defaultContent);

        [DllImport("apppreviewcore.dll", EntryPoint = "setEmptyContainerText", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setEmptyContainerText(nint containerId, nint content);

        [DllImport("apppreviewcore.dll", EntryPoint = "setEmptyContainerPixelSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setEmptyContainerPixelSize(nint containerId, int size);

        [DllImport("apppreviewcore.dll", EntryPoint = "setWidgetContainerZIndex", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setWidgetContainerZIndex(nint containerId, int zIndex);

        [DllImport("apppreviewcore.dll", EntryPoint = "setWidgetContainerVisible", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setWidgetContainerVisible(nint containerId, bool visible);

        [DllImport("apppreviewcore.dll", EntryPoint = "startPreviewFromContainer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int startPreviewFromContainer(nint containerId);


        [DllImport("apppreviewcore.dll", EntryPoint = "destroyWidgetContainer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int destroyWidgetContainer(nint containerId);
        public ContainerPreview(WidgetContainerData containerData, bool isCreate = false)
        {
            // The handle must exist before WinId and Uuid are set, because both are derived from
            // it.
            _containerId = CreateWidgetContainer(containerData, isCreate);
            containerData.WinId = _containerId;
            // The handle is read as an ANSI string and parsed as a Guid. If the read yields null,
            // the existing Uuid is kept. Guid.Parse throws if the text is not a valid Guid.
            containerData.Uuid = Guid.Parse(Marshal.PtrToStringAnsi(_containerId) ?? containerData.Uuid.ToString());
            _containerData = containerData;
            if (isCreate )
            {
                // The task is not awaited, so the constructor returns before the border settings
                // are applied. Exceptions thrown inside the task do not reach the caller.
                Task.Run(() =>
                {
                    InitContainerPreview(containerData);
                }); 
            }
        }

        private void InitContainerPreview(WidgetContainerData containerData)
        {
            // A Style of 0 means no border, so all border and music settings are skipped.
            if (containerData.Border is not null && containerData.Border.Style != 0)
            {
                // Styles up to 5 use BorderSource directly, with null becoming an empty string.
                // Higher styles resolve a path through PatternBorderCatalog from both the current
                // and the original source.
                var borderSource = containerData.Border.Style <= 5 ? containerData.Border.BorderSource ?? string.Empty : PatternBorderCatalog.ResolveBorderPath(containerData.Border.BorderSource, containerData.Border.OriginalBorderSource);
                SetWidgetBorderType(containerData.Border.Style, borderSource);
                SetWidgetBorderWidth(containerData.Border.Width);
                SetWidgetBorderScrollSpeed(containerData.Border.Effects?.Speed ?? 0);
                // An empty or null colour falls back to fully transparent "#00000000". The
                // foreground colour below gets the same fallback.
                SetWidgetBorderBackColor(string.IsNullOrEmpty(containerData.Border.BackgroundColor) ? "#00000000" : containerData.Border.BackgroundColor);
                SetWidgetBorderGraColor(string.IsNullOrEmpty(containerData.Border.ForegroundColor) ? "#00000000" : containerData.Border.ForegroundColor);
                // Only MoveType.CLOCK_WISE maps to direction 0; every other move type, including a missing
                // Effects, maps to 1.
                SetWidgetBorderDirection(containerData.Border.Effects?.MoveType == MoveType.CLOCK_WISE ? 0 : 1);
                if (containerData.Border.AudioListData != null)
                {
                    // Music is set only when the audio list exists and has at least one entry.
                    if (containerData.Border.AudioListData.audioList?.Count > 0)
                    {
                        SetWidgetBackMusic(containerData.Border.AudioListData);
                    }
                }
            }
            if (containerData.Fold != null)
            {
                // Any Fold data disables dragging, whatever its contents.
                SetWidgetDragEnable(false);
            }
        }

        /// <summary>
        /// 节目单的容器的位置信息
        /// </summary>
        public Layout ContainerLayout => _containerData.Layout;
        public override nint GetId() => _containerId;

        /// <summary>
        /// Returns the handle used by every later native call.
        /// </summary>
        private nint CreateWidgetContainer(WidgetContainerData containerData, bool isCreate = false)
        {
            nint result;
            if (isCreate)
            {
                var defaultStr = GetDefaultContent(containerData);
                var defaultContent = StringToIntPtr(defaultStr);
                result = createWidgetContainer(defaultContent);
                // The JSON buffer is freed right after the native call, so the native side must
                // not keep the pointer.
                Marshal.FreeHGlobal(defaultContent);
                return result;
            }
            else
            {
                // On this path the unmanaged copy of the Uuid string itself becomes the handle,
                // and it is not freed here.
                result = StringToIntPtr(containerData.Uuid.ToString());
                return result;
            }
        }
       
        protected virtual string GetDefaultContent(WidgetContainerData containerData)
        {
            Dictionary<string, object> dictionary = new();
          
            // The layout entry is added only when all four string fields are non-empty. The
            // numeric xNum, yNum, widthNum and heightNum values are then converted with ToInt32.
            if (
                !string.IsNullOrEmpty(containerData.Layout?.x) &&
                !string.IsNullOrEmpty(containerData.Layout?.y) &&
                !string.IsNullOrEmpty(containerData.Layout?.width) &&
                !string.IsNullOrEmpty(containerData.Layout?.height)
            )
            {
                Dictionary<string, object> layoutDictionary = new();
                layoutDictionary.Add("x", ToInt32(containerData.Layout?.xNum));
                layoutDictionary.Add("y", ToInt32(containerData.Layout?.yNum));
                layoutDictionary.Add("width", ToInt32(containerData.Layout?.widthNum));
                layoutDictionary.Add("height", ToInt32(containerData.Layout?.heightNum));
                dictionary.Add("layout", layoutDictionary);
            }
            dictionary.Add("zOrder", containerData.ZOrder);
            // A missing Layout is treated like NaN screen sides.
            var screenW = containerData.Layout?.screenWidth ?? double.NaN;
            var screenH = containerData.Layout?.screenHeight ?? double.NaN;
            if (double.IsNaN(screenW)) screenW = 100;
            if (double.IsNaN(screenH)) screenH = 100;
            // The empty-text pixel size is a fifteenth of half the shorter screen side, with a
            // floor of 8. For example, 1920×1080 gives 1080/2/15 = 36. With no layout, the 100×100
            // default gives 3.33, which is raised to 8.
            double pixelSize = Math.Min(screenW, screenH) / 2 / 15;
            pixelSize = Math.Max(pixelSize, 8);
            dictionary.Add("emptyContent", ResourceDictionaryManager.GetResource("NoMediaContent_Tip2"));
            // The cast truncates, so 36.9 would become 36.
            dictionary.Add("emptyPixelSize", (int)pixelSize);

            var json = ModelToJson(dictionary);

            return json;
        }

        /// <summary>
        /// 删除容器
        /// </summary>
        /// <returns></returns>
        public int DeleteWidgetContainer()
        {
            // Returns the native result code unchanged.
            return destroyWidgetContainer(_containerId);
        }

        /// <summary>
        /// 播放 容器里的content
        /// </summary>
        /// <returns></returns>
        public int StartPreview()
        {
            return startPreviewFromContainer(_containerId);
        }
        /// <summary>
        /// 容器启用禁用
        /// </summary>
        /// <returns></returns>
        public bool SetWidgetContainerEnable(bool enable)
        {
            // Returns true only when the native call returns 0.
            return setWidgetContainerEnable(GetId(), enable) == 0;
        }
    }
}
