/*
 * Program playback states; without explicit values, PAUSE is 0, STOP 1, NORMAL 2.
 */
namespace Brireria.Core.Device.Model.Data
{
    public enum NormalProgramStatus
    {
        PAUSE,
        STOP,
        NORMAL
    }
    
}
