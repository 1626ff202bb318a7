/*
 * Normal-protocol converter that adds nothing to BaseConvertProtocol's inherited behavior.
 */
namespace Brireria.Core.Program.Convert
{
    public class ConvertNormalProtocol : BaseConvertProtocol
    {
    }
}
