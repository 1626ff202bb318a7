/*
 * Wraps any call's result: Code 0 means success, and the Success, Error and Create factories all
 * end in the constructor. Message joins the code, the device's message and data, and a JSON
 * serialization of Data into one diagnostic string.
 */
using Brireria.Base.Utils.Helper;

namespace brireria.Core.Device.Model.Protocol;

public class ResultData<T>
{
    public ResultData(
        int code,
        T data = default,
        string originalMessage = null,
        string originalData = null,
        string sn = null)
    {
        Code = code;
        Data = data;
        OriginalMessage = originalMessage;
        OriginalData = originalData;
        Sn = sn;
    }

    /// <summary>
    /// Fixes Code at 0, so IsSuccess is true for the returned result.
    /// </summary>
    public static ResultData<T> Success(T data = default,
        string originalMessage = null,
        string originalData = null,
        string sn = null)
    {
        return Create(0, data, originalMessage, originalData, sn);
    }

    /// <summary>
    /// Data is left at default(T); passing code 0 here still gives IsSuccess true, because success
    /// depends on Code alone.
    /// </summary>
    public static ResultData<T> Error(int code,
        string originalMessage = null,
        string originalData = null,
        string sn = null)
    {
        return Create(code, default, originalMessage, originalData, sn);
    }

    /// <summary>
    /// Shared by both factories; it only forwards its arguments to the constructor.
    /// </summary>
    public static ResultData<T> Create(int code,
        T data = default,
        string originalMessage = null,
        string originalData = null,
        string sn = null)
    {
        return new ResultData<T>(code, data, originalMessage, originalData, sn);
    }

    /// <summary>
    /// 错误码
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// 返回数据
    /// </summary>
    public T Data { get; set; }

    /// <summary>
    /// 设备sn
    /// </summary>
    public string Sn { get; set; }

    /// <summary>
    /// 设备返回的消息
    /// </summary>
    public string OriginalMessage { get; set; }

    /// <summary>
    /// 设备返回的数据
    /// </summary>
    public string OriginalData { get; set; }

    /// <summary>
    /// 是否请求成功
    /// </summary>
    public bool IsSuccess => Code == 0;

    /// <summary>
    /// error msg
    /// </summary>
    public string Message => $"Code:{Code} " +
                             $"OriginalMessage:{OriginalMessage} OriginalData:{OriginalData} " +
                             $"Data:{iJsonConvert.SerializeObject(Data)}"; 
}
