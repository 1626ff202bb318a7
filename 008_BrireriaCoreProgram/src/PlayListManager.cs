/*
 * A singleton over the playlist store. It converts PlayListData to and from stored entities for
 * insert, delete, update, count and query, including a per-program-type query that logs its
 * timing. It also records which program each device serial number is linked to, through a shared
 * device data access. A private concurrent dictionary caches those links per serial number; it is
 * filled on successful updates and on store reads that find a row, and no entry is ever removed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Brireria.Base.Log;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program
{
	public class PlayListManager : Brireria.Base.Utils.Models.NormalSingleton<PlayListManager>
	{
		private readonly DbAccess.DataAccess.PlaylistDataAccess dataAccess = new();
		 
		/// <summary>
		/// 设备关联设置
		/// </summary>
		private readonly Device.DAL.DbAccess.DeviceRelatedProgramsDataAccess _deviceRelatedProgramsDataAccess = Device.DAL.DbAccess.DeviceRelatedProgramsDataAccess.Instance;

		/// <summary>
		/// 设备关联节目缓存
		/// </summary>
		private readonly ConcurrentDictionary<string, Device.DAL.DBModel.DeviceRelatedProgramsEntity> _deviceRelatedProgramCache = new();

		/// <summary>
		/// 添加PlayList
		/// </summary>
		/// <param name="data">playlist数据</param>
		/// <returns>true 成功  false 失败</returns>
		public bool AddPlayList(PlayListData data) => dataAccess.Insert(data.ToPlayList()) != null;
		 

		/// <summary>
		/// 通过UUID删除PlayList
		/// </summary>
		/// <param name="uuid"></param>
		/// <returns>true 成功  false 失败</returns>
		public bool DeletePlayList(string uuid) => dataAccess.Delete(r => r.Uuid == uuid);


		/// <summary>
		/// 更新playlist数据
		/// </summary>
		/// <param name="data">playlist数据</param>
		/// <returns>true 成功  false 失败</returns>
		public bool ModifyPlayList(PlayListData data)
		{
			return dataAccess.Update(data.ToPlayList());
		}

		/// <summary>
		/// 获得PlayList列表
		/// </summary>
		/// <returns></returns>
		public List<PlayListData> QueryPlayLists()
		{
			// A null entity set yields an empty list; otherwise the rows are materialized before
			// each one is converted.
			return dataAccess.Entities == null ? [] : [.. dataAccess.Entities.ToList().Select(r => r.ToPlayListData())];
		}

		/// <summary>
		/// 通过UUID获得PlayList
		/// </summary>
		/// <param name="guid"> playlist uuid</param>
		/// <returns>playlistData 成功  null 失败</returns>
		public PlayListData? QueryPlayList(string guid)
		{
			// Only the first row with this Uuid is returned; any duplicates are ignored.
			var entity = dataAccess.Select(r => r.Uuid == guid).FirstOrDefault();
			if (entity == null)
				return null;

			return entity.ToPlayListData();
		}

		/// <summary>
		/// 查播放列表(优化延时性能)
		/// </summary>
		/// <param name="programType">节目类型</param>
		public List<PlayListData> QueryPlayListsByProgramType(ProgramType programType)
		{
			var sw = Stopwatch.StartNew();
			if (dataAccess == null)
			{
				return [];
			}

			// Null and empty results both return an empty list after logging rows=0. Under 6 rows
			// the conversion runs in order; from 6 rows up it uses PLINQ without AsOrdered, so the
			// returned order is not guaranteed to match the query order.
			var rows = dataAccess.Select(r => r.ProgramType == programType)?.ToList();
			if (rows == null || rows.Count == 0)
			{
				sw.Stop();
				NLogHelper.LogInfo(LogModuleType.DataBaseOperation, $"[PerfTiming][DB] QueryPlayListsByProgramType end programType={(int)programType} rows=0 elapsedMs={sw.ElapsedMilliseconds}");
				return [];
			}

			// 小批次顺序转换，大列表改为并行转换降低延迟。
			var list = rows.Count < 6
				? rows.ConvertAll(ConvertPlayListData.ToPlayListData)
				: [.. rows.AsParallel().Select(ConvertPlayListData.ToPlayListData)];

			sw.Stop();
			// The log holds the numeric program type, the converted row count and the elapsed
			// milliseconds for the query plus the conversion.
			NLogHelper.LogInfo(LogModuleType.DataBaseOperation, $"[PerfTiming][DB] QueryPlayListsByProgramType end programType={(int)programType} rows={list.Count} elapsedMs={sw.ElapsedMilliseconds}");
			return list;
		}

		/// <summary>
		/// 查左侧模板列表富转换版本
		/// </summary>
		/// <param name="programType">节目类型</param>
		public List<PlayListData> QueryPlayListMetaList(ProgramType programType)
		{
			if (dataAccess == null)
			{
				return [];
			}

			// The meta query itself is done entirely by the data access class; this method only
			// guards against a null field.
			return dataAccess.QueryPlayListMetaList(programType);
		}

		/// <summary>
		/// 是否存在
		/// </summary>
		/// <param name="data"></param>
		/// <returns> true存在  false不存在  </returns>
		public bool IsExist(PlayListData data) => dataAccess.Count(r => r.Uuid == data.Uuid) > 0;

		/// <summary>
		/// 是否支持超宽屏
		/// </summary>
		/// <param name="deviceModel">设备模型</param>
		/// <returns>true 超宽屏 false 非超宽屏</returns>
		public bool IsSupportSuperWideScreen(brireria.Core.Device.Model.Device.DeviceModel? deviceModel)
		{
			// Returns false when the model or its SFConfig is null; otherwise it returns the
			// PlayManager SuperWideScreen flag.
			return deviceModel != null &&
				   deviceModel.SFConfig != null &&
				   deviceModel.SFConfig.ConfigInfo.PlayManager.SuperWideScreen;
		}

		/// <summary>
		/// 选择设备关联播放节目 
		/// </summary>
		/// <param name="sn">设备sn</param>
		/// <param name="programId">节目名称</param>
		/// <param name="programType">节目类型</param>
		/// <returns></returns>
		public bool UpdateDeviceRelatedProgram(string sn, string programId, int programType = 0)
		{
			var entity = new Device.DAL.DBModel.DeviceRelatedProgramsEntity()
			{
				Sn = sn,
				ProgramId = programId,
				ProgramType = programType
			};

			// The cache changes only after the store reports success, so a failed write leaves any
			// earlier cached link in place; both outcomes are logged with sn and programId.
			if (_deviceRelatedProgramsDataAccess.AddOrUpdateDeviceRelatedProgram(entity))
			{
				// Replaces any earlier cached link for this sn with the entity that was just
				// written.
				_deviceRelatedProgramCache[sn] = entity;
				NLogHelper.LogInfo("设备关联成功sn:" + sn + ",programId:" + programId);
				return true;
			}
			NLogHelper.LogInfo("设备关联失败sn:" + sn + ",programId:" + programId);
			return false;
		}

		/// <summary>
		/// 查询设备关联节目
		/// </summary>
		/// <param name="sn">设备sn</param>
		/// <returns></returns>
		public Device.DAL.DBModel.DeviceRelatedProgramsEntity? QueryDeviceRelatedProgram(string sn)
		{
			// A blank sn or the literal "-" returns null without touching the cache or the store.
			if (string.IsNullOrWhiteSpace(sn) || sn == "-")
			{
				return null;
			}

			// Once an sn is cached, later reads return the cached entity and never consult the
			// store again.
			if (_deviceRelatedProgramCache.TryGetValue(sn, out var cachedProgram))
			{
				return cachedProgram;
			}

			var program = _deviceRelatedProgramsDataAccess.QueryDeviceRelatedProgram(sn);
			// A missing link is not cached, so an sn with no row hits the store on every call.
			if (program != null)
			{
				_deviceRelatedProgramCache[sn] = program;
			}

			return program;
		}
	}
}
