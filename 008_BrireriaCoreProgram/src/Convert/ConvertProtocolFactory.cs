/*
 * Picks the converter for a ProtocolType: Normal gives ConvertNormalProtocol, JT gives
 * ConvertJTProtocol, and any other value throws NotImplementedException.
 */
namespace Brireria.Core.Program.Convert;

public static class ConvertProtocolFactory
{
    public static BaseConvertProtocol CreateProtocolConvert(ProtocolType type)
    {
        switch (type)
        {
            case ProtocolType.Normal:
                return new ConvertNormalProtocol();
            case ProtocolType.JT:
                return new ConvertJTProtocol();
            default:
                throw new NotImplementedException("Protocol type not implemented");
        }
    }
}
