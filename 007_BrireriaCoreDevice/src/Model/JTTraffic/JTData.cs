/*
 * Builds the byte payload for a command. The instruction code's bytes come first, then the
 * optional prefix bytes, then the optional data, all in one array exposed as TrafficData and named
 * trafficData in JSON. For example, code 0x0102 with prefix {0xAA} and data {0x01, 0x02} gives
 * {0x02, 0x01, 0xAA, 0x01, 0x02}.
 */
using System;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.JTTraffic
{
    public class JTData
    {
        [JsonProperty(PropertyName = "trafficData")]
        public byte[] TrafficData { get; set; }

        public JTData()
        {
            // Empty rather than null, so Length can be read on a fresh instance.
            TrafficData = Array.Empty<byte>();
        }

        /// <summary>
        /// 流量字节码
        /// </summary>
        /// <param name="code"></param>
        /// <param name="data"></param>
        /// <param name="dataPreParams"></param>
        public JTData(InstructionCode code, byte[] data = null, params byte[] dataPreParams)
        {
            var cs = InstructionCodeToBytes(code);

            // A null data or prefix counts as zero length, so a bare code gives an array of 1 to 4
            // bytes.
            byte[] trafficData = new byte[(data != null ? data.Length : 0) + (dataPreParams != null ? dataPreParams.Length : 0) + cs.Length];

            var index = 0;
            Array.Copy(cs, 0, trafficData, 0, cs.Length);
            index += cs.Length;

            if (dataPreParams != null)
            {
                Array.Copy(dataPreParams, 0, trafficData, index, dataPreParams.Length);
                index += dataPreParams.Length;
            }

            if (data != null)
            {
                Array.Copy(data, 0, trafficData, index, data.Length);
            }

            this.TrafficData = trafficData;
        }


        /// <summary>
        /// 将 InstructionCode 转换为字节数组（小端序）
        /// </summary>
        /// <param name="code">指令代码</param>
        /// <returns>1至4字节的字节数组</returns>
        private static byte[] InstructionCodeToBytes(InstructionCode code)
        {
            // 将枚举值转换为 int 类型
            int codeInt = (int)code;

            // 使用小端序（Little Endian）进行转换
            if (codeInt <= 0xFF)
            {
                // Width follows the numeric value, not the enum type: 0x05 gives the single byte
                // {0x05}.
                return new byte[] { (byte)(codeInt) };
            }
            else if (codeInt <= 0xFFFF)
            {
                // Low byte first: 0x1234 gives {0x34, 0x12}.
                return new byte[] {
                    (byte)codeInt,
                    (byte)(codeInt >> 8),
                };
            }
            else if (codeInt <= 0xFFFFFF)
            {
                // 0x010203 gives {0x03, 0x02, 0x01}. Larger values fall through to BitConverter,
                // which writes all four bytes in the machine's own byte order.
                return new byte[] {
                    (byte)codeInt,
                    (byte)(codeInt >> 8),
                    (byte)(codeInt >> 16)
                };
            }
            else
            {
                // 直接使用 BitConverter（自动处理系统字节序）
                return BitConverter.GetBytes(codeInt);
            }

        }
    }
}
