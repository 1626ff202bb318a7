/*
 * Shared by Gps, Lora and RFManageInfo to report a sync state; both values are longs that start at
 * 0, which reads as unsynced with no last-message time.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
	[DataContract]
	public class SyncStatus : ViewModelBase
	{
		private long _lastMessageTime;
		private long _status;

		/// <summary>
		/// 上次发送（接收）同步信息的时间（10位时间戳）
		/// </summary>
		[JsonProperty("lastMessageTime")]
		public long LastMessageTime { get => _lastMessageTime; set => SetProperty(ref _lastMessageTime, value); }

		/// <summary>
		/// 设备的同步状态（ 0：未未同步 1：已同步）
		/// </summary>
		[JsonProperty("status")]
		public long Status { get => _status; set => SetProperty(ref _status, value); }
	}
}
