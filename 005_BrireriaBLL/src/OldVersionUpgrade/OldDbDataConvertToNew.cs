using Brireria.Core.Program.Model.Data;

namespace Brireria.Bll.OldVersionUpgrade
{
    public static partial class OldDbDataConvertToNew
    {
        public static bool ConvertToWidget(object oldDbData, out WidgetData widgetData)
        {
            // Casting to dynamic picks the overload by the record's runtime type; a type with no
            // matching overload throws a RuntimeBinderException instead of returning false.
            return ConvertToWidget((dynamic)oldDbData, null, out widgetData);
        }
    }
}
