namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 开始传输的检查结果：能否传输、错误码与终端分配的方案
/// </summary>
public class CheckTransferResult
{
    /// <summary>
    /// The field names are the JSON keys, so renaming any of them changes what gets read.
    /// </summary>
    public bool canTranster;

    public int errorCode;

    public string error;

    public AppliedInfos appliedInfos;
}

/// <summary>
/// 结束传输时确认的方案信息
/// </summary>
public class ConfirmInformation : TransferSolutionlData
{
}
