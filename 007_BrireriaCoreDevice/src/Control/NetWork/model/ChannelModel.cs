/*
 * Newtonsoft.Json shapes for a channel query: ChannelList carries the entries under "result" plus
 * an autoChannel integer, and each ChannelResult holds value, frequency, AP channel and AP band
 * integers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.NetWork.model
{
    public class ChannelResult
    {
        [JsonProperty("value")]
        public int Value { get; set; }

        [JsonProperty("frequency")]
        public int Frequency { get; set; }

        [JsonProperty("apChannel")]
        public int ApChannel { get; set; }

        [JsonProperty("apBand")]
        public int ApBand { get; set; }
    }

    public class ChannelList
    {
        [JsonProperty("result")]
        public List<ChannelResult> Result { get; set; }

        [JsonProperty("autoChannel")]
        public int AutoChannel { get; set; }
    }
}
