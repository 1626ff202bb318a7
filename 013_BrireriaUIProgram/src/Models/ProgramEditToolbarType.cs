/*
 * Program edit toolbar commands: Less and More, sizing, clear, delete, z-order moves, and the fill
 * and alignment choices listed last.
 */
namespace Brireria.UI.Program.Models
{
    public enum ProgramEditToolbarType
    {
        Less = 0,
        More,
        OriginalSize,
        AutoFit,
        Clear,
        Delete,
        UpZorder,
        DownZorder,
        TopZorder,
        BottomZorder,
        // 对齐方式
        Full, VFull, HFull, VTop, VCenter, VBottom, HLeft, HCenter, HRight,
    }
}
