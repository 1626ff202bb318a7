using Brireria.Core.Program.Model;
using Brireria.Core.Program.Models.JsonModel;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Publish;

namespace Brireria.Core.Program.Convert
{
    /// <summary>
    /// 协议
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// 普通协议
        /// </summary>
        Normal,

        /// <summary>
        /// JT协议
        /// </summary>
        JT
    }
}
