/*
 * Deep-copies an object through an in-memory XML round trip, so only members XmlSerializer can
 * write and read back survive the copy.
 */
using System.IO;
using System.Xml.Serialization;
namespace Brireria.UI.Program.Helper;

public static class DeepCopyHelper
{
    public static T DeepCopy<T>(T obj)
    {
        XmlSerializer formatter = new XmlSerializer(typeof(T));
        using (MemoryStream stream = new MemoryStream())
        {
            formatter.Serialize(stream, obj);
            stream.Position = 0;
            return (T)formatter.Deserialize(stream);
        }
    }
}
