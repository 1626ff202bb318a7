/*
 * Maps a schedule between ScheduleEntity and ScheduleData, copying the same eleven fields in each
 * direction. CreatedTime and UpdateTime on the entity match DesktopCreateTime and
 * DesktopUpdateTime on the model. The class holds no state and both methods are static. A null
 * input gives a new empty object, not null.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.Convert;

/// <summary>
/// 数据库模型与Schedule数据转换
/// </summary>
public class ConvertScheduleData
{
    /// <summary>
    /// ScheduleEntity转ScheduleData
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static ScheduleData ToScheduleData(ScheduleEntity model)
    {
        // Only these eleven fields are mapped; any other member of the target keeps its default
        // value.
        if (model != null)
        {
            return new ScheduleData
            {
                Uuid = model.Uuid,
                DesktopCreateTime = model.CreatedTime,
                DesktopUpdateTime = model.UpdateTime,
                Name = model.Name,
                Width = model.Width,
                Height = model.Height,
                DeviceSn = model.DeviceSn,
                Series = model.Series,
                Equipment = model.Equipment,
                Remark = model.Remark,
                FileSize = model.FileSize
            };
        }

        return new ScheduleData();
    }

    /// <summary>
    /// ScheduleData转ScheduleEntity
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static ScheduleEntity ToScheduleEntity(ScheduleData model)
    {
        // Mirror of ToScheduleData, so a field added to one method must be added to the other to
        // survive a round trip.
        if (model != null)
        {
            return new ScheduleEntity()
            {
                Uuid = model.Uuid,
                CreatedTime = model.DesktopCreateTime,
                UpdateTime = model.DesktopUpdateTime,
                Name = model.Name,
                Width = model.Width,
                Height = model.Height,
                DeviceSn = model.DeviceSn,
                Series = model.Series,
                Equipment = model.Equipment,
                Remark = model.Remark,
                FileSize = model.FileSize
            };
        }

        return new ScheduleEntity();
    }
}
