/*
 * Models a versioned supported-function configuration and the description of RS232 sensors: each
 * sensor has identity fields, a baud rate, supported function codes and the protocols used to
 * query it. A protocol pairs a read command with a reply rule, which gives the header position and
 * length, the reply length, the verification fields and a list of per-function data rules. All
 * values are taken as they appear in the JSON; no class here checks ranges or that indexes fall
 * inside the reply.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class SupportedFunctionConfig
    {
        private string _version;
        private SFConfigInfo _configInfo;

        /// <summary>
        /// This is the only constructor, so Newtonsoft passes the "version" value to it and then
        /// sets ConfigInfo; if "config_info" is absent, the empty SFConfigInfo created here
        /// remains.
        /// </summary>
        public SupportedFunctionConfig(string version)
        {
            _version = version;
            _configInfo = new SFConfigInfo();
        }

        [JsonProperty("version")]
        public string Version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }

        [JsonProperty("config_info")]
        public SFConfigInfo ConfigInfo
        {
            get
            {
                return _configInfo;
            }

            set
            {
                _configInfo = value;
            }
        }
    }

    // ==以下为RS232 sensor支持的状态机制==
    public class SupportSensorConfigModel
    {
        [JsonProperty("osFileNodePath")]
        public string OsFileNodePath { get; set; }

        /// <summary>
        /// Uses the capitalised key "Sensors" while the neighbouring key starts lowercase; like
        /// every list property here, it is null when absent.
        /// </summary>
        [JsonProperty("Sensors")]
        public List<SensorInfo> Sensors { get; set; }
    }

    public class SensorInfo
    {
        [JsonProperty("sensorDevID")]
        public int SensorDevID { get; set; }

        [JsonProperty("sensorManufacturer")]
        public int SensorManufacturer { get; set; }

        [JsonProperty("vendorAliasName")]
        public string VendorAliasName { get; set; }

        [JsonProperty("productModel")]
        public string ProductModel { get; set; }

        [JsonProperty("sensorType")]
        public string SensorType { get; set; }

        [JsonProperty("commandType")]
        public int CommandType { get; set; }

        [JsonProperty("baudRate")]
        public int BaudRate { get; set; }

        [JsonProperty("supportFunction")]
        public List<int> SupportFunction { get; set; }

        [JsonProperty("isSupportOnce")]
        public bool IsSupportOnce { get; set; }

        /// <summary>
        /// GeneralProtocol holds a list, while MultiplyProtocol below is a single Protocol that is
        /// null if omitted.
        /// </summary>
        [JsonProperty("generalProtocol")]
        public List<Protocol> GeneralProtocol { get; set; }

        [JsonProperty("multiplyProtocol")]
        public Protocol MultiplyProtocol { get; set; }
    }

    public class Protocol
    {
        [JsonProperty("commandRead")]
        public string CommandRead { get; set; }

        [JsonProperty("replyRegular")]
        public ReplyRegular ReplyRegular { get; set; }
    }

    public class ReplyRegular
    {
        [JsonProperty("frameHeader")]
        public string FrameHeader { get; set; }

        [JsonProperty("headerIndex")]
        public int HeaderIndex { get; set; }

        [JsonProperty("headerLen")]
        public int HeaderLen { get; set; }

        [JsonProperty("replyLen")]
        public int ReplyLen { get; set; }

        [JsonProperty("aFunctionRegular")]
        public List<FunctionRegular> AFunctionRegular { get; set; }

        [JsonProperty("verifyIndex")]
        public int VerifyIndex { get; set; }

        [JsonProperty("verifyLen")]
        public int VerifyLen { get; set; }

        /// <summary>
        /// An int here, while FunctionRegular.DataUnit is a string.
        /// </summary>
        [JsonProperty("verifyDataUnit")]
        public int VerifyDataUnit { get; set; }

        [JsonProperty("verificationMode")]
        public int VerificationMode { get; set; }
    }

    public class FunctionRegular
    {
        [JsonProperty("subProtocolFunction")]
        public int SubProtocolFunction { get; set; }

        [JsonProperty("dataStartIndex")]
        public int DataStartIndex { get; set; }

        [JsonProperty("dataLen")]
        public int DataLen { get; set; }

        [JsonProperty("dataUnit")]
        public string DataUnit { get; set; }

        /// <summary>
        /// Ints default to zero when omitted, so a missing index or length cannot be told apart
        /// from an explicit 0.
        /// </summary>
        [JsonProperty("dataInd")]
        public int DataInd { get; set; }
    }
}
