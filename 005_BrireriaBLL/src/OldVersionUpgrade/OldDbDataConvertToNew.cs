using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Number;
using Brireria.Core.CommonConfig;
using Brireria.Core.Program.Model.Data;
using Brireria.Library.CommonConfig;
using Brireria.Library.CommonData;
using Brireria.MessageCenter.Model.Data;
using static Brireria.Core.Program.Model.Data.TextWidgetItem;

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
