/*
 * Defines a request envelope made of a Source naming the sender and a list of TaskItem entries.
 * Each task has a type string, an action byte, a status, an error code and a Data payload whose
 * shape depends on the task. Error pairs a short error code with an optional description.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;

#nullable enable
namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class RequestData
{
    /// <summary>
    /// Get-only with an inline initializer, so each new RequestData starts with Nova_PlatForm and
    /// ComputerTerminal.
    /// </summary>
    [JsonProperty("source")]
    public Source Source { get; } = new Source(PlatFormType.Nova_PlatForm, PlatForm.ComputerTerminal);


    public RequestData()
    {
        TaskArray = new List<TaskItem>();
    }

    [JsonProperty("taskArray")]
    public List<TaskItem> TaskArray { get; set; }


}

/// <summary>
/// 任务体
/// 注意: data会根据任务不同类型而不同
/// </summary>
[DataContract]
public class TaskItem
{
    public TaskItem()
    {
        // Data starts as an empty object so it is not null; Type stays null until set.
        Data = new object();
    }

    public TaskItem(string type, byte action, object data)
    {
        Type = type;
        Action = action;
        Data = data;
    }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("action")]
    public byte Action { get; set; }

    [JsonProperty("status")]
    public byte State { get; set; }

    [JsonProperty("errorCode")]
    public short ErrorCode { get; set; }

    [JsonProperty("data")]
    public object Data { get; set; }


    
}


[DataContract]
public class Error
{
    [JsonProperty("errorCode")]
    public short Type { get; set; }

    [JsonProperty("errorDiscription")]
    public string? ErrorDiscription { get; set; }
}
