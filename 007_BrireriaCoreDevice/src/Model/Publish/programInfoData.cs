/*
 * Plain field set for one program: id, size, duration, name, dimensions, publish time and schedule
 * flag.
 */
namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 节目信息
/// </summary>
public class programInfoData
{
    public string uuid;
    public long size;
    public long duration;
    public string programName;
    public int width;
    public int height;
    public long publishTime;
    public bool isSchedule;
}
