/*
 * Describes one installed application as returned by a software version query: package name,
 * version name, numeric version code, a network-permission flag and a label, each mapped to its
 * JSON key.
 */
using Newtonsoft.Json;
using Brireria.Core.Device.Util;
using System;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.NetWork;

[DataContract]
public class SoftwareVersionInfo
{
    private string _packageName;
    private string _version;
    private int _versionCode;
    private bool _isNetWorkPermission;

    /// <summary>
    /// 应用包名，唯一标识
    /// </summary>
    [JsonProperty("packageName")]
    public string PackageName
    {
        get { return _packageName; }
        set { _packageName = value; }
    }

    /// <summary>
    /// 应用版本名
    /// </summary>
    [JsonProperty("versionName")]
    public string Version
    {
        get { return _version; }
        set { _version = value; }
    }

    /// <summary>
    /// 应用版本号
    /// </summary>
    [JsonProperty("versionCode")]
    public int VersionCode
    {
        get { return _versionCode; }
        set { _versionCode = value; }
    }

    /// <summary>
    /// 是否需要网络权限
    /// </summary>
    [JsonProperty("isNetWorkPermission")]
    public bool IsNetWorkPermission
    {
        get { return _isNetWorkPermission; }
        set { _isNetWorkPermission = value; }
    }

    /// <summary>
    /// 应用的标签
    /// </summary>
    [JsonProperty("label")]
    public string Label { get; set; }

    /// <summary>
    /// Because the class carries DataContract, Json.NET serializes only members marked with
    /// JsonProperty, so Status stays out of the JSON and is set only in code.
    /// </summary>
    public SoftwareStatus Status { get; set; }
}
