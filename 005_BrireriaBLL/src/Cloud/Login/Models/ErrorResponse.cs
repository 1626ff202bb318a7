/*
 * Base for cloud response models: reads the optional "error" object and exposes its code, its
 * message and the nested detail code and message, each null when the error or its details are
 * absent.
 */
using Newtonsoft.Json;
using Brireria.UI.Cloud.request;

namespace Brireria.BLL.Cloud.Login.Models;

public class ErrorResponse
{
    [JsonProperty("error")]
    public Error? Error { get; set; }
    
    public int? ErrorCode => Error?.Code;
    
    public string? ErrorMsg => Error?.Message;
    
    public string? CloudErrorCode => Error?.ErrorDetails?.Code;
    
    public string? CloudErrorMsg => Error?.ErrorDetails?.Message;
}
