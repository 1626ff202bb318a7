using Brireria.Base.Utils.Helper;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// A struct, so it is copied on assignment. The parameterless constructor below supplies the
/// defaults used when sending.
/// </summary>
public struct EndTransferRequestData
{
    /// <summary>
    /// 终端源
    /// </summary>
    public Source source;
    /// <summary>
    /// 发布点位置
    /// </summary>
    public string spotsType;

    /// <summary>
    /// 节目单状态（default：正常状态，lockimitateProgramStatus：点位锁定状态）
    /// </summary>
    public string normalProgramStatus;
    /// <summary>
    /// 延迟播放时间
    /// </summary>
    public long delayTime;
    /// <summary>
    /// 强制播放节目时间
    /// </summary>
    public long playTime;

    /// <summary>
    /// 文件发送后是否立即播放
    /// </summary>
    public bool playImmediately;

    /// <summary>
    /// 是否支持MD5校验
    /// </summary>
    public bool isSupportMd5Checkout;

    /// <summary>
    /// Filled from what the terminal returned earlier, and must be sent back without changes.
    /// </summary>
    public TransferSolutionlData confirmedInfos; //从应用返回的数据，原路带回


    /// <summary>
    /// Calling new EndTransferRequestData() runs this constructor, but
    /// default(EndTransferRequestData) skips it and leaves source null and isSupportMd5Checkout
    /// false.
    /// </summary>
    public EndTransferRequestData()
    {
        spotsType = null;
        normalProgramStatus = null;
        delayTime = 0;
        playTime = 0;
        playImmediately = false;
        confirmedInfos = default(TransferSolutionlData);
        // platform 2 and type 1 identify the sender, as the inline comments note.
        source = new Source()
        {
            platform = 2, // PlatFormType.Host_PlatFrom,
            type = 1// PlatForm.ComputerTerminal
        };

        isSupportMd5Checkout = true;
    }
};
