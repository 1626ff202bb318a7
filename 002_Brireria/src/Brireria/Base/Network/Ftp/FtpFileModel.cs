/*
 * Holds data for FTP transfers: a local and server path pair for one file, and progress arguments
 * that turn byte counts into a whole-number percentage.
 */
namespace Brireria.Base.Network.Ftp
{
    /// <summary>
    /// 一次FTP传输的本地路径与服务器路径
    /// </summary>
    public class FtpFileModel
    {
        public string LocalFilePath { get; set; }

        public string ServerFilePath { get; set; }
    }

    /// <summary>
    /// FTP传输进度
    /// </summary>
    public class FtpTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The percentage uses integer division, so 1023 of 2048 bytes gives 49.
        /// </summary>
        public FtpTransferProgressEventArgs(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; }

        public long TotalBytes { get; }

        /// <summary>
        /// 0-100；总大小未知时为0
        /// </summary>
        public int PercentComplete => TotalBytes > 0 ? (int)(TransferredBytes * 100 / TotalBytes) : 0;
    }
}
