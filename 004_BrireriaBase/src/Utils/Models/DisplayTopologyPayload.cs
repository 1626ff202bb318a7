/*
 * Pairs a source with an epoch. TryParse maps a payload to its parts, a bare string to (string,
 * 0), and anything else, null included, to ("unknown", 0).
 */
namespace Brireria.Base.Utils.Models
{
    public readonly record struct DisplayTopologyPayload(
        string Source,
        int Epoch)
    {
        public static (string Source, int Epoch) TryParse(object data) => data switch
        {
            DisplayTopologyPayload p => (p.Source, p.Epoch),
            string s => (s, 0),
            _ => ("unknown", 0),
        };
    }
}
