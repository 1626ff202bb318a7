using Brireria.Core.Device.Control.NetWork.model;

namespace brireria.Core.Device.Control.NetWork;

/// <summary>
/// 终端 Wi-Fi 当前使用的信道（与信道列表中的一项同一结构）
/// </summary>
public class PostChannel : ChannelResult
{
}
