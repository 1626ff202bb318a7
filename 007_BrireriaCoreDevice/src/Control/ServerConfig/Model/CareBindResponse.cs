/*
 * Holds the two integer fields returned by a Care bind request.
 */
namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class CareBindResponse
    {
        public int IsReregistering { get; set; }

        public int Result { get; set; }
    }
}
