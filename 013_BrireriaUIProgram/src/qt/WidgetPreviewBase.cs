/*
 * Manages preview widgets that live in a native library. It turns a WidgetData into a JSON-style
 * description, has the native side create the widget, and keeps the returned handle together with
 * the handle of the container that hosts it. The constructor sets the fields and creates or adopts
 * the widget synchronously. It then runs the post-create step (Z order and duration) on a
 * thread-pool task that is not awaited. Subclasses supply the type code and can reshape the
 * description through virtual hooks for preview type, in-animation and metadata. Border and
 * background-music setters target the container handle when there is one, and the widget's own
 * handle otherwise.
 */
using System.Runtime.InteropServices;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.UI.Program.qt;

public abstract class WidgetPreviewBase : MediaWidgetBase
{
// 导入DLL
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint createWidget(int type, nint containerId, nint defaultContent);

    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int addWidget(nint containerId, nint widgetId);

    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int deleteWidget(nint widgetId);

    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int deleteWidgetFromContainer(nint containerId, nint widgetId);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int switchContainerIndex(nint containerId, nint widgetId);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int widgetUpFromContainer(nint containerId, nint widgetId);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int widgetDownFromContainer(nint containerId, nint widgetId);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int widgetInsertFromContainer(nint containerId, nint widgetId, int index);
    
    /// <summary>
    /// Handle of the hosting container. IntPtr.Zero marks a standalone widget, which changes how
    /// selection, border and music calls are routed.
    /// </summary>
    protected readonly nint ContainerId;

    /// <summary>
    /// Either the handle returned by native createWidget, or, when an existing widget is adopted, a
    /// pointer made from the data's Uuid string. DeleteWidget reads it back as an ANSI string.
    /// </summary>
    protected readonly nint WidgetId;
    
    protected WidgetData WidgetData;

    protected abstract int GetWidgetType();

    /// <summary>
    /// Deletes a widget by string id. A null, empty or whitespace containerId uses deleteWidget,
    /// and any other value uses deleteWidgetFromContainer. The result is true only when the native
    /// call returns 0.
    /// </summary>
    public static bool RemoveWidgetById(string widgetId, string containerId = "")
    {
        nint widgetIdPtr = Marshal.StringToHGlobalAnsi(widgetId);
        // A blank container id leaves this pointer at zero, and the zero test on the next line
        // picks which native delete to call.
        nint containerIdPtr = string.IsNullOrWhiteSpace(containerId) ? nint.Zero : Marshal.StringToHGlobalAnsi(containerId);
        nint ptr = containerIdPtr == IntPtr.Zero ? deleteWidget(widgetIdPtr) : deleteWidgetFromContainer(containerIdPtr, widgetIdPtr);
        return ptr == 0;
    }
        
    protected WidgetPreviewBase(nint containerId, WidgetData widgetData, bool isCreate = true)
    {
        ContainerId = containerId;
        WidgetData = widgetData;
        // Creation runs the virtual hooks (GetWidgetType, GetDefaultContent and those they call)
        // from inside the base constructor, so a subclass override executes before that subclass's
        // own constructor body has run.
        WidgetId = CreateWidget(containerId, widgetData, isCreate);
        // AfterCreateWidget runs on the thread pool and is not awaited, so Z order and duration
        // may not yet be applied when the constructor returns.
        Task.Run(InitWidget);
    }

    public Layout? ContainerLayout {
        get {
            return WidgetData.Layout;
        }
    }
    
    public WidgetData? GetWidgetData()
    {
        return WidgetData;
    }

    public override nint GetId()
    {
        return WidgetId;
    }

    /// <summary>
    /// Z order is always sent. Duration is sent only when it is positive, so zero or a negative
    /// value leaves whatever the native widget already has.
    /// </summary>
    protected virtual void AfterCreateWidget()
    {
        if (WidgetData != null)
        {
            SetWidgetZ(WidgetData.ZOrder);
            if (WidgetData.Duration > 0)
            {
                SetWidgetDuration(WidgetData.Duration);
            }
        }
    }

    nint OnCreateWidget(nint containerId, WidgetData widgetData)
    {
        // The content string lives in unmanaged memory only for the duration of the createWidget
        // call and is freed immediately after it.
        nint defaultContentPtr = StringToIntPtr(GetDefaultContent(widgetData));
        // With no container, a pointer made from an empty string is passed instead of zero.
        nint widgetId = createWidget(GetWidgetType(), containerId == IntPtr.Zero ? StringToIntPtr("") : containerId, defaultContentPtr);
        Marshal.FreeHGlobal(defaultContentPtr);
        return widgetId;
    }

    /// <summary>
    /// Builds the creation description. type, backgroundColor (falling back to "#00000000"),
    /// duration, singleLine, zOrder and aiGenerated are always present. layout, displayRatio,
    /// dataSource, inAnimation and metadata are added only when their conditions below hold.
    /// </summary>
    protected virtual Dictionary<string, object> GetDefaultContentDic(WidgetData widgetData)
    {
        Dictionary<string, object> contentDic = new() {
            { "type", GetWidgetPreviewType(widgetData) },
            { "backgroundColor", widgetData.BackgroundColor ?? "#00000000" }
        };
        // All four layout numbers must be non-NaN. If, say, widthNum is NaN, the whole layout key
        // is omitted rather than sent partially. Values pass through ToInt32 before being stored.
        if (widgetData.Layout!=null && !double.IsNaN(widgetData.Layout.xNum) && !double.IsNaN(widgetData.Layout.yNum)
                                    && !double.IsNaN(widgetData.Layout.widthNum) && !double.IsNaN(widgetData.Layout.heightNum))
        {
            var layoutDic = new Dictionary<string, object> {
                { "x", ToInt32(widgetData.Layout.xNum) },
                { "y", ToInt32(widgetData.Layout.yNum) },
                { "width", ToInt32(widgetData.Layout.widthNum) },
                { "height", ToInt32(widgetData.Layout.heightNum) }
            };
            contentDic.Add("layout", layoutDic);
        }

        contentDic.Add("duration", widgetData.Duration);
        contentDic.Add("singleLine", widgetData.singleLine);
        contentDic.Add("zOrder", widgetData.ZOrder);
        contentDic.Add("aiGenerated", widgetData.AiGenerated);

        if (!string.IsNullOrWhiteSpace(widgetData.DisplayRatio))
        {
            contentDic.Add("displayRatio", widgetData.DisplayRatio); 
        }
        
        if (!string.IsNullOrWhiteSpace(widgetData.OriginalDataSource))
        {
            contentDic.Add("dataSource", widgetData.OriginalDataSource);
        }

        // The base HasInAnimation returns false, so inAnimation appears only for subclasses that
        // override it.
        if (HasInAnimation(widgetData.InAnimation) && widgetData.InAnimation != null)
        {
            contentDic.Add("inAnimation", widgetData.InAnimation);
        }

        // Metadata goes through the subclass hook first, and a null result leaves the key out.
        object? metadataValue = widgetData.Metadata is null ? null : ProcessWidgetDataMetadata(widgetData.Metadata);
        if (metadataValue != null)
        {
            contentDic.Add("metadata", metadataValue);
        }

        return contentDic;
    }
    
    protected virtual string GetDefaultContent(WidgetData widgetData)
    {
        var content = GetDefaultContentDic(widgetData);
        return ModelToJson(content);
    }

    protected virtual string GetWidgetPreviewType(WidgetData widgetData) {
      return widgetData.Type;
    }

    protected virtual bool HasInAnimation(InAnimation? widgetDataInAnimation) {
      return false;
    }

    protected virtual object ProcessWidgetDataMetadata(object metadata) {
      return metadata;
    }

    /// <summary>
    /// With isCreate false, no native widget is created and the id is built from the data's Uuid.
    /// Either way the handle is written back to widgetData.widgetId, so the data and the preview
    /// refer to the same handle.
    /// </summary>
    nint CreateWidget(nint containerId, WidgetData widgetData, bool isCreate)
    {
        nint widgetId = isCreate ? OnCreateWidget(containerId, widgetData) : StringToIntPtr(widgetData.Uuid.ToString());
        widgetData.widgetId = widgetId;
        return widgetId;
    }

    public void InitWidget()
    {
        AfterCreateWidget();
    }
        
    public int DeleteWidget()
    {
       // Marshal.PtrToStringAnsi returns null for IntPtr.Zero, so a standalone widget yields ""
       // here and RemoveWidgetById takes the deleteWidget path. The return value is inverted to 0
       // on success and 1 on failure.
       var widgetId = Marshal.PtrToStringAnsi(WidgetId) ?? "";
       var containerId = Marshal.PtrToStringAnsi(ContainerId) ?? "";
       return RemoveWidgetById(widgetId, containerId) ? 0 : 1;
    }
    
    /// <summary>
    /// Inside a container, selection only calls switchContainerIndex and does not use the select
    /// flag. A standalone widget defers to the base behaviour.
    /// </summary>
    public override void SetWidgetSelect(bool select)
    {
        if (ContainerId != IntPtr.Zero)
        {
            switchContainerIndex(ContainerId, WidgetId);
        }
        else
        {
            base.SetWidgetSelect(select);
        }
    }
    
    /// <summary>
    /// The three reorder calls pass ContainerId as stored and discard the native return value.
    /// </summary>
    public void SetWidgetDownFromContainer()
    {
        widgetDownFromContainer(ContainerId, WidgetId);
    }

    public void SetWidgetUpFromContainer()
    {
        widgetUpFromContainer(ContainerId, WidgetId);
    }
    
    public void SetWidgetInsertFromContainer(int index)
    {
        widgetInsertFromContainer(ContainerId, WidgetId, index);
    }

    /// <summary>
    /// For a widget inside a container, the border and background-music settings below apply to the
    /// container handle, not to the widget itself.
    /// </summary>
    public override int SetWidgetBorderType(int type, string path)
    {
        return SetWidgetBorderTypeImpl(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, type, path);
    }

    public override int SetWidgetBorderWidth(int width)
    {
        return setWidgetBorderWidth(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, width);
    }

    public override int SetWidgetBorderBackColor(string color)
    {
        return this.ConvertStringAndExecute(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, color, setWidgetBorderBackColor);
    }

    public override int SetWidgetBorderGraColor(string color)
    {
        return this.ConvertStringAndExecute(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, color, setWidgetBorderGraColor);
    }

    public override int SetWidgetBorderScrollSpeed(int speed)
    {
        return SetWidgetBorderScrollSpeedImpl(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, speed);
    }
    
    public override int SetWidgetBackMusic(AudioListData audioListData)
    {
        var id = ContainerId == IntPtr.Zero ? WidgetId : ContainerId;
        return SetWidgetBackMusicImpl(id, audioListData);
    }
    
    public override int SetWidgetBackMusicDuration(long duration)
    {
        // The long duration is narrowed with an int cast, which in the default unchecked context
        // wraps values above int.MaxValue.
        return SetWidgetBackMusicDurationImpl(ContainerId == IntPtr.Zero ? WidgetId : ContainerId, (int)duration);
    }
}
