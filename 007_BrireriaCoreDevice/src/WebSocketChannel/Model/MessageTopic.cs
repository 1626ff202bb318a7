namespace Brireria.Core.Device.WebSocketChannel.Model;

/// <summary>
/// Members carry no explicit values, so each number depends on position; add new topics only at the
/// end if numbers are stored or compared.
/// </summary>
public enum MessageTopic
{
    /// <summary>
    /// The first two topics handle subscription management rather than device events.
    /// </summary>
    subscriptions_topic,
    unsubscriptions_topic,

    source_switch_step,         //信源切换阶段
    screen_source_change,       //屏幕输出信源事件
    screen_source_state_change, //信源状态
    device_net_eth,             //有线网络
    device_net,
    device_net_wifi,            //WIFI网络
    device_net_ap,              //wifi ap热点
    device_net_mobile_level,    //手机信号强度
    play_sync_state_change,     //播放同步进度状态改变(节目下载进度状态)
    play_event,                 //播放事件
    play_region_program_info,   //分区播放进度

    media_error,                //媒体播放失败消息
    media_success,              //媒体播放成功消息
    monitor_udisk_mount,        //监控U盘插入
    monitor_memory_info,        //监控内存实时数据
    monitor_cpu_temperature,    //监控CPU温度
    monitor_udisk_remount,      //U盘重挂载
    monitor_board_temperature,  //功能板卡温度
    monitor_fan_speed,          //风扇速度
    /// <summary>
    /// The spelling devive is kept as it stands; if topic names are matched as strings, correcting
    /// it would stop matching that topic.
    /// </summary>
    devive_out_port_net,        //监控设备网络口绑定/解绑
    monitor_fpga_status,        //FPGA状态
    monitor_multifunction_card_sensor_data,      //多功能板卡外设端口状态、多功能板卡功耗、多功能板卡传感器数据
    monitor_board_sensor_data,               //功能板卡传感器数据
    serial_device_lora_status,  //lora状态
    serial_device_lora_info,    //lora信息
    monitor_gps_data,          //GPS信息

    bind_calrano_status_result,// vnnox状态
    monitor_led_ports_load_info, //led端口负载信息
    monitor_receiveCard_recovery_status,// 卡恢复状态

    wifi_connect_state_changed,// wifi状态
    screen_display_configScreen_result, // 输出时序状态
    upgrade_status,                    // 升级状态
    screen_display_realScreenResolution,// 分辨率

    bind_care_status_result, // 大白绑定护眼状态
    program_compress_status, // 节目文件压缩
    cellular_log_progress,  // 日志进度
    
    /// <summary>
    /// Added last, so existing topic numbers stay the same.
    /// </summary>
    device_net_timing_config, // 其他信号源定时开关机
    CorrectTimeInfoNtfy, // 对时配置变化通知
}
