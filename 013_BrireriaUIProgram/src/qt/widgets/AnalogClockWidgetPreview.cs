/*
 * Previews an analog clock widget through the NAnalogClock_* functions of the native preview
 * library. At creation the base class serialises the WidgetData. This class's metadata hook first
 * turns the metadata into an AnalogClock and fills in defaults: font family, hour text colour, GMT
 * offset and image paths. After creation, the public setters push single clock properties by
 * WidgetId through shared helpers that take the handle, the value and the native function to call.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.UI.Program.qt.widgets;

public class AnalogClockWidgetPreview:WidgetPreviewBase
{
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint NAnalogClock_createWidget();
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setName(nint id, nint name);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setTimeZone(nint id, nint timeZone);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setHourMarkerStyle(nint id, nint hourMarkerStyle);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setMinMarkerStyle(nint id, nint minMarkerStyle);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setHourMarkerColor(nint id, nint hourMarkerColor);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setMinMarkerColor(nint id, nint minMarkerColor);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setSecMarkerColor(nint id, nint secMarkerColor);

    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setDateVisible(nint id, int visible);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setDateFontStyle(nint id, nint fontStyle);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setContent(nint id, nint content);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setFontStyle(nint id, nint fontStyle);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setBackgroundImage(nint id, nint path);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setSecondsEnable(nint id, bool enable);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setBackgroundColor(nint id, nint color);
    
    [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern int NAnalogClock_setClockHandImage(nint id,nint path);
    
    /// <summary>
    /// isCreate false adopts an existing widget id instead of creating a native widget.
    /// </summary>
    public AnalogClockWidgetPreview(nint containerId,WidgetData widgetData,bool isCreate=true):base(containerId,widgetData,isCreate){
        
    }
    
    /// <summary>
    /// Creates a standalone clock with a zero container handle.
    /// </summary>
    public AnalogClockWidgetPreview(WidgetData widgetData):this(IntPtr.Zero,widgetData){
        
    }

    /// <summary>
    /// Metadata may arrive as an AnalogClock or as something whose ToString is deserialised into
    /// one. If deserialisation or CopyObject yields null, the metadata is returned unchanged. All
    /// edits below are made on the object that CopyObject returns.
    /// </summary>
    protected override object ProcessWidgetDataMetadata(object metadata) {
      AnalogClock? analogClockNew = null;
      if (metadata is AnalogClock analogClock) {
        analogClockNew = analogClock;
      }
      else {
        analogClockNew = iJsonConvert.DeserializeObject<AnalogClock>(metadata.ToString());
      }
      
      if (analogClockNew is null) {
        return base.ProcessWidgetDataMetadata(metadata);
      }
      
      var analogClockCopy = iJsonConvert.CopyObject(analogClockNew);

      if (analogClockCopy is null) {
        return base.ProcessWidgetDataMetadata(metadata);
      }
      
      // A missing font family becomes a one-element collection holding the default font name.
      if (analogClockCopy.HourScale.TextAttributes.Font.Family == null)
      {
        analogClockCopy.HourScale.TextAttributes.Font.Family = new ObservableCollection<string>(new List<string> { CustomFontManager.DefaultFontName });
      }
      
      if (analogClockCopy.HourScale.TextAttributes.TextColor == null)
      {
        // A missing hour text colour falls back to the hour scale's Color, read from the object
        // before copying.
        analogClockCopy.HourScale.TextAttributes.TextColor = analogClockNew.HourScale.Color;
      }
      
      // Looks the time zone ID up in the system list. On a match, Gmt is replaced with that
      // entry's Offset. Without a match Gmt keeps its value, and an empty Gmt then falls back to
      // "GMT+08:00".
      var curTimeZone = TimeZoneTool.GetTimeZoneList(TimeZoneTool.DeviceTimeZoneType.System, true).FirstOrDefault(r=>r.TimeZoneID == analogClockCopy.TimeZone);
      if (curTimeZone != null)
      {
        analogClockCopy.TimeZone = curTimeZone.TimeZoneID;
        analogClockCopy.Gmt = curTimeZone.Offset;
      }
      
      if(string.IsNullOrEmpty(analogClockCopy.Gmt))
      {
        analogClockCopy.Gmt = "GMT+08:00";
      }

      // When images are used, each of the four drawables is prefixed with BackgroundImgPath and a
      // backslash, so "hand.png" becomes BackgroundImgPath + "\hand.png".
      if (analogClockCopy.Useimg) {
        analogClockCopy.HourHand.Drawable = AnalogClock.BackgroundImgPath + "\\" + analogClockCopy.HourHand.Drawable;
        analogClockCopy.MinuteHand.Drawable = AnalogClock.BackgroundImgPath + "\\" + analogClockCopy.MinuteHand.Drawable;
        analogClockCopy.SecondHand.Drawable = AnalogClock.BackgroundImgPath + "\\" + analogClockCopy.SecondHand.Drawable;
        analogClockCopy.Background.Drawable = AnalogClock.BackgroundImgPath + "\\" + analogClockCopy.Background.Drawable;
      }
      
      return analogClockCopy;
    }

    /// <summary>
    /// Type code that the base class passes to createWidget.
    /// </summary>
    protected override int GetWidgetType()
    {
        return 1;
    }
    
    public int SetTimeZone(string timeZone,string gmt)
    {
        // Zone and offset travel as one string joined by a semicolon. For example, ("Zone",
        // "GMT+01:00") is sent as "Zone;GMT+01:00".
        return SetZoneOrColorOrContent(timeZone+";"+gmt, NAnalogClock_setTimeZone);
    }
    
    public  int SetHourMarkerStyle(AnalogClockScale scale)
    {
        return SetStyle(scale,NAnalogClock_setHourMarkerStyle);
    }
    
    public  int SetMinuteMarkerStyle(AnalogClockScale scale)
    {
        return SetStyle(scale,NAnalogClock_setMinMarkerStyle);
    }
    
    public  int SetHourMarkerColor(string color)
    {
        return SetZoneOrColorOrContent(color, NAnalogClock_setHourMarkerColor);
    }
         
    public  int SetMinuteMarkerColor(string color)
    {
        return SetZoneOrColorOrContent(color, NAnalogClock_setMinMarkerColor);
    }
        
    public  int SetSecondMarkerColor(string color)
    {
        return SetZoneOrColorOrContent(color, NAnalogClock_setSecMarkerColor);
    }
    
    public  int SetContent(string content)
    {
        return SetZoneOrColorOrContent(content, NAnalogClock_setContent);
    }

    public  int SetDateVisible(bool visible)
    {
        // The native setter takes an int, so true maps to 1 and false to 0. SetSecondsEnable
        // instead passes the bool with default marshalling.
        int b = visible ? 1 : 0;
        return NAnalogClock_setDateVisible(WidgetId, b);
    }

    public int SetDateFontStyle(TextProperty textProperty)
    {
        return SetFontStyle(textProperty, NAnalogClock_setDateFontStyle);
    }

    public int SetTextFontStyle(TextProperty textProperty)
    {
        return SetFontStyle(textProperty, NAnalogClock_setFontStyle);
    }

    /// <summary>
    /// The three private helpers below bind WidgetId so that each public setter only names its
    /// value and its native function.
    /// </summary>
    private int SetFontStyle(TextProperty textProperty, Func<nint, nint, int> func)
    {
        return this.ConvertJsonAndExecute(WidgetId, textProperty, func);
    }
    
    private int SetZoneOrColorOrContent(string text, Func<nint, nint, int> func)
    {
        return this.ConvertStringAndExecute(WidgetId, text, func);
    }
    
    private int SetStyle(AnalogClockScale scale, Func<nint, nint, int> func)
    {
        return this.ConvertJsonAndExecute(WidgetId, scale, func);
    }
    
    public int SetBackgroundImage(string path)
    {
        return SetZoneOrColorOrContent(path, NAnalogClock_setBackgroundImage);
    }
    
    public int SetClockHandImage(AnalogClockHandImage analogClockHandImage)
    {
        // This is the only setter that passes no handle; it uses the ConvertJsonAndExecute
        // overload without an id argument.
        return this.ConvertJsonAndExecute(analogClockHandImage, NAnalogClock_setClockHandImage);
    }

    public int SetSecondsEnable(bool enable)
    {
        return NAnalogClock_setSecondsEnable(WidgetId, enable);
    }
    
    public  int SetBackgroundColor(string backgroundColor)
    {
        return SetZoneOrColorOrContent(backgroundColor, NAnalogClock_setBackgroundColor);
    }
}
