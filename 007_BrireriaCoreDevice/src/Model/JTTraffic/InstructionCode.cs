namespace Brireria.Core.Device.Model.JTTraffic
{
    /// <summary>
    /// Requests and responses are mostly paired with the response one above the request, such as
    /// 112 and 113.
    /// </summary>
    public enum InstructionCode
    {
        SetPublicSDKReq = 0,            //设置国标密码请求
        SetPublicSDKRep = 1,            //设置国标密码响应
        GetPublicSDKReq = 2,            //查询国标密码请求
        GetPublicSDKRep = 3,            //查询国标密码响应
        SetSwitchingProtocolReq = 4,    //设置交通切换协议版请求
        SetSwitchingProtocolRep = 5,    //设置交通切换协议版响应
        GetSwitchingProtocolReq = 6,    //查询交通切换协议版请求
        GetSwitchingProtocolRep = 7,    //查询交通切换协议版响应
        SetPlayProgramName = 17,        //交通指令 设置播放节目名称 请求
        RecvSetPlayProgramName = 18,    //交通指令 设置播放节目名称 响应
        SetPlayProgramSend = 19,        //交通指令 发送播放节目 请求
        RecvSetPlayProgramSend = 20,    //交通指令 发送播放节目 响应
        /// <summary>
        /// RemovePlaylist (174) has no response code in this enum.
        /// </summary>
        RemovePlaylist = 174,           //交通指令 删除播放列表 请求
        SetPlayListSend = 27,           //交通指令 发送播放列表 请求
        RecvSetPlayListSend = 28,       //交通指令 发送播放列表 响应
        PlayIngContent = 45,            //交通指令 查询当前播放内容 请求
        RecvPlayIngContent = 46,        //交通指令 查询当前播放内容 响应
        AllPlayIngContent = 58,         //交通指令 查询所有播放内容 请求
        RecvAllPlayIngContent = 59,     //交通指令 查询所有播放内容 响应
        SetEncryptionReq = 112,          //设置加密 请求
        SetEncryptionRep = 113,          //设置加密 响应
        RealTimeUpdate = 136,            //实时监控数据 请求
        RecvRealTimeUpdate = 137,        //实时监控数据 响应
        /// <summary>
        /// A single value used for both the file name list query and the partial update reply.
        /// </summary>
        GetFileNameList = 185,                  //局部更新json数据格式响应报文 响应

        GetVirtualConnection = 211,   // 查询虚拟连接板信息 请求
        /// <summary>
        /// Text box query is 230 while setting it is 229, so these two are out of order by number.
        /// </summary>
        GetTextBox = 230,      //查询文本版显示详细信息 请求
        SetTextBox = 229,      //设置文本版显示详细信息 请求
        SetVirtualConnectionReq = 243,         //设置虚拟连接板信息 请求
        SetVirtualConnectionRep = 244,         //设置虚拟连接板信息 响应

        /// <summary>
        /// A notice with no matching request code.
        /// </summary>
        FileSendOverRep = 249,        //文件传输讯息通知
    }
}
