/*
 * Reads and writes device group index rows on top of DataAccessBase, through a lazily created
 * shared Instance. AddOrUpdate looks up the primary key before choosing update or insert.
 * AddOrUpdateList does the same for a batch with one lookup query, splitting items into an insert
 * list and an update list. DeleteList removes rows one at a time, and every method reports its
 * result as a bool.
 */
using Brireria.Base.DB.DAL.DapperData;
using brireria.Core.Device.DAL.DBModel;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Brireria.Core.Device.DAL.DbAccess
{
    public class DeviceGroupIndexDBAccess
          : DataAccessBase<DeviceGroupIndexEntity>
    {
        private static readonly object _syncRoot = new object();

        public DeviceGroupIndexDBAccess() { }
        private static DeviceGroupIndexDBAccess _deviceModelDBAccess;
        public static DeviceGroupIndexDBAccess Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both passed the outer check from each
                // creating one.
                if (_deviceModelDBAccess == null)
                {
                    lock (_syncRoot)
                    {
                        if (_deviceModelDBAccess == null)
                            _deviceModelDBAccess = new DeviceGroupIndexDBAccess();
                    }
                }
                return _deviceModelDBAccess;
            }
        }
        /// <summary>
        /// 单条数据添加
        /// </summary>
        /// <param name="deviceGroupIndex"></param>
        /// <returns></returns>
        public bool Add(DeviceGroupIndexEntity deviceGroupIndex)
        {
            // Success is judged only by Insert returning a non-null value.
            return Insert(deviceGroupIndex) != null;
        }

        public bool AddOrUpdate(DeviceGroupIndexEntity deviceGroupIndex)
        {
            // A null entity or an empty Id returns false without touching the database.
            if (deviceGroupIndex == null || string.IsNullOrEmpty(deviceGroupIndex.Id))
            {
                return false;
            }

            if (SelectByPrimaryKey(deviceGroupIndex.Id) != null)
            {
                return Update(deviceGroupIndex);
            }

            return Insert(deviceGroupIndex) != null;
        }

        /// <summary>
        /// 批量插入或者更新
        /// </summary>
        /// <param name="deviceGroupIndices"></param>
        /// <returns></returns>
        public bool AddOrUpdateList(IEnumerable<DeviceGroupIndexEntity> deviceGroupIndices)
        {
            if (deviceGroupIndices == null)
            {
                return false;
            }

            // Drops null or empty-Id items and collapses duplicate Ids, compared ordinally,
            // keeping the last occurrence; for example A(v1), B, A(v2) becomes A(v2), B.
            var normalizedItems = deviceGroupIndices
                .Where(x => x != null && !string.IsNullOrEmpty(x.Id))
                .GroupBy(x => x.Id, StringComparer.Ordinal)
                .Select(g => g.Last())
                .ToList();

            // Returns false when nothing valid remains, including for an empty input.
            if (normalizedItems.Count == 0)
            {
                return false;
            }

            var batchIdList = normalizedItems.Select(item => item.Id).ToList();
            // One query finds which batch Ids already exist; the set uses ordinal comparison to
            // match the grouping above.
            var existingIds = new HashSet<string>(
                Select(entity => batchIdList.Contains(entity.Id)).Select(entity => entity.Id),
                StringComparer.Ordinal);

            var insertItems = new List<DeviceGroupIndexEntity>();
            var updateItems = new List<DeviceGroupIndexEntity>();

            foreach (var item in normalizedItems)
            {
                if (existingIds.Contains(item.Id))
                {
                    updateItems.Add(item);
                }
                else
                {
                    insertItems.Add(item);
                }
            }

            // A failed InsertList or a failed UpdateList makes the method
            // return false.
            if (insertItems.Count > 0 && !InsertList(insertItems))
            {
                return false;
            }

            // Inserts run before updates, so if the updates fail the method returns false while
            // the inserted rows stay written.
            if (updateItems.Count > 0 && !UpdateList(updateItems))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="deviceGroupIndices"></param>
        /// <returns></returns>
        public bool DeleteList(List<DeviceGroupIndexEntity> deviceGroupIndices)
        {
            // TrueForAll stops at the first Delete that returns false, so later items are not
            // attempted; a null list throws.
            return deviceGroupIndices.TrueForAll(x => Delete(x));
        }
    }
}
