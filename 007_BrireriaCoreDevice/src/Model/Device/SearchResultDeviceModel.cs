/*
 * Plain public-field record of a device found by search: identity strings, logical screen size,
 * ports, model id, privacy flag, maximum size and connection entries, none of them validated here.
 */
using System;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Device
{
    public class SearchResultDeviceModel
    {
        public string productName = null;
        public string platform = null;
        public string sn = null;
        /// <summary>
        /// 屏幕逻辑宽
        /// </summary>
        public int width;
        /// <summary>
        /// 屏幕逻辑高
        /// </summary>
        public int height;
        public string aliasName;
        public string key;
        public int ftpPort;
        public int tcpPort;
        public int syssetFtpPort;
        public int syssetTcpPort;
        public int modelId;
        public Boolean privacy;
        public int terminalEntrancePortHttps;
        public int terminalEntrancePortWebSocket;
        public int maxWidth;
        public int maxHeght;
        /// <summary>
        /// Has no initializer, so the list is null unless assigned.
        /// </summary>
        public List<DeviceConnectInfo> ipBeans;

       
    }
}
