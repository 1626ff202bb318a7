/*
 * Stores device model entities keyed by Sn through the Dapper data-access base, behind one lazily
 * created shared instance. The single-item methods check for a row with the same Sn and then
 * update or insert. The list method removes duplicate entries, finds the existing Sns in one
 * query, and inserts new entities before it updates existing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.DAL.DBModel;
using Brireria.Base.DB.DAL.DapperData;

namespace brireria.Core.Device.DAL.DbAccess;

public class DeviceModelDBAccess : DataAccessBase<DAL.DBModel.DeviceModelEntity>
{
    private static readonly object _syncRoot = new object();
    private static DeviceModelDBAccess _deviceModelDBAccess;
    /// <summary>
    /// Double-checked lock: the outer null check skips the lock once the instance exists. The inner
    /// check stops two threads that both saw null from each creating an instance.
    /// </summary>
    public static DeviceModelDBAccess Instance
    {
        get
        {
            if (_deviceModelDBAccess == null)
            {
                lock (_syncRoot)
                {
                    if (_deviceModelDBAccess == null)
                    {
                        _deviceModelDBAccess = new DeviceModelDBAccess();
                    }
                }
            }

            return _deviceModelDBAccess;
        }
    }

    private DeviceModelDBAccess()
    {
    }

    public bool AddOrUpdate(DeviceModelEntity deviceModelEntity)
    {
        // Whether a row exists is decided by Sn alone, and a non-null return from Insert counts as
        // success.
        var count = Count(x => x.Sn == deviceModelEntity.Sn);
        if (count >= 1)
        {
            return Update(deviceModelEntity);
        }
        else
        {
            return Insert(deviceModelEntity) != null;
        }

    }

    /// <summary>
    /// Returns false without writing anything when no row has this Sn, whereas AddOrUpdate would
    /// insert it.
    /// </summary>
    public bool UpdateIfExist(DeviceModelEntity deviceModelEntity)
    {
        var exists = Count(x => x.Sn == deviceModelEntity.Sn) >= 1;
        return exists && Update(deviceModelEntity);
    }

    public bool AddOrUpdateList(IEnumerable<DeviceModelEntity> deviceModelEntities)
    {
        if (deviceModelEntities == null)
        {
            return false;
        }

        // 先进行去重操作
        var deduplicatedList = deviceModelEntities
            .Where(x => x != null && !string.IsNullOrEmpty(x.Sn))
            .GroupBy(x => x.Sn, StringComparer.Ordinal)
            .Select(g => g.Last()) // 使用该列表中最后一次出现的项
            .ToList();

        // Null entities and empty Sns were dropped, and grouping is ordinal, so "ab" and "AB" stay
        // separate. Input [A v1, B, A v2] becomes [A v2, B]. If no valid entries remain, the
        // method returns false.
        if (deduplicatedList.Count == 0)
        {
            return false;
        }

        // 直接获取 Sn 列表用于查询
        var batchSnList = deduplicatedList.Select(item => item.Sn).ToList();
        // One query fetches the rows whose Sn is in this batch, so each item is sorted into update
        // or insert without a lookup per item.
        var existingSns = new HashSet<string>(
            Select(entity => batchSnList.Contains(entity.Sn))
                .Select(entity => entity.Sn),
            StringComparer.Ordinal);

        var entitiesToInsert = new List<DeviceModelEntity>();
        var entitiesToUpdate = new List<DeviceModelEntity>();

        foreach (var item in deduplicatedList)
        {
            if (existingSns.Contains(item.Sn))
            {
                entitiesToUpdate.Add(item);
            }
            else
            {
                entitiesToInsert.Add(item);
            }
        }

        if (entitiesToInsert.Count > 0)
        {
            // A failed batch insert makes this method return false, as a failed batch update does.
            if (!InsertList(entitiesToInsert))
            {
                return false;
            }
        }

        // Updates run only after the inserts succeed, because a failed insert returns before any
        // update is tried.
        if (entitiesToUpdate.Count > 0 && !UpdateList(entitiesToUpdate))
        {
            return false;
        }

        return true;
    }
}
