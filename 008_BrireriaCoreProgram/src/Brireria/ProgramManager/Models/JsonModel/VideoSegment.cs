using Newtonsoft.Json;

namespace Brireria.ProgramManager.Models.JsonModel
{
	/// <summary>
	/// 单片区域片段
	/// </summary>
	public class VideoSegment
	{
		/// <summary>
		/// 片段索引
		/// </summary>
		[JsonProperty("index")]
		public int Index { get; set; }

		/// <summary>
		/// 片段名字
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// X坐标
		/// </summary>
		[JsonProperty("x")]
		public int X { get; set; }

		/// <summary>
		/// Y坐标
		/// </summary>
		[JsonProperty("y")]
		public int Y { get; set; }

		/// <summary>
		/// 宽度
		/// </summary>
		[JsonProperty("width")]
		public int Width { get; set; }

		/// <summary>
		/// 高度
		/// </summary>
		[JsonProperty("height")]
		public int Height { get; set; }
	}
}
