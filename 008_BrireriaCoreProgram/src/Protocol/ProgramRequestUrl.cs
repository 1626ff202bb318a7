/*
 * Holds a relative server path constant for exporting the chip info list.
 */
namespace brireria.Core.Program.Protocol {
    /// <summary>
    /// 通讯地址维护
    /// </summary>
    public static class ProgramRequestUrl {
        public const string CBBSPECURL = @"/Admin/ChipInfo/exportChipInfo"; //导出芯片列表
    }
}
