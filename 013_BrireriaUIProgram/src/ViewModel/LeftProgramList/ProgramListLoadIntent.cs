namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    /// <summary>
    /// Loader 的意图：LoadExisting（访问设备）/ CreateDefault（生成本地默认列表不访问设备）/ Clear（清空）。
    /// </summary>
    internal enum ProgramListLoadIntent
    {
        /// <summary>
        /// LoadExisting is the default value and the only intent that contacts the device.
        /// </summary>
        LoadExisting,
        CreateDefault,
        Clear
    }
}
