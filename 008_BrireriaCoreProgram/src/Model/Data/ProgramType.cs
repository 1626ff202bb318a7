namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// 播单类型
    /// </summary>
    public enum ProgramType
    {
        /// <summary>
        /// 普通播单
        /// </summary>
        Common,

        /// <summary>
        /// JT节目
        /// </summary>
        JtProgram
    }

    public static class ProgramTypeExtensions
    {
        public static bool IsJtProgram(this ProgramType programType) => programType == ProgramType.JtProgram;
    }
}
