/*
 * Integer operation codes for starting (4) and stopping (5) 4G log recording.
 */
namespace Brireria.Core.Device.Log.Model
{
    public static class FourGLogOperationType
    {
        public const int StartRecord = 4;
        
        public const int StopRecord = 5;
    }
}
