namespace Brireria.Core.ProgramImport.Model
{
    public enum ProgramImportFromDeviceTaskStatus
    {
        /// <summary>
        /// ImportSuccess is listed first, so it equals zero, the default value.
        /// </summary>
        ImportSuccess,//导入成功
        Wait,        // 等待
        Importing,  //  导入进行中
        ImportFailed, //导入失败
        ImportCancel, //取消导入
    }
}
