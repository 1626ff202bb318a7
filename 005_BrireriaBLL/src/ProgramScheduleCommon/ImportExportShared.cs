/*
 * Shared static helpers for program import and export. They include a stage table that maps a
 * stage's own 0 to 100 progress onto one overall 0 to 100 value, and a chunked file copy that
 * reports progress and removes partial output on cancel or error. There are also checks on source
 * size and destination free space, used before copying. The rest resolves folders under a fixed
 * base folder name and makes program names unique. The only static state is the read-only range
 * table and the constants.
 */
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;

namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 导入、导出共用工具类
/// </summary>
public static class ImportExportShared
{
    #region 常量定义 支持 `常量 导入和导出使用
    public const string DEFAULT_STARTTIME = "1640-02-01T00:00:00Z+08:00"; // 万年历表示的起始时间  加上时区
    /// <summary>
    /// Appended by GetImportPath and GetExportPath when a path does not already end with it.
    /// </summary>
    public const string _baseFolder = "nova";
    public const string _commandfile = "command.json";
    public const string _media = "media";
    public const string _programPath = "program";
    #endregion

    // 文件拷贝章节进度配置（总进度 0~100）
    private static readonly Dictionary<ProgressStatus, (double Start, double End)> _progressRanges = new()
    {
        { ProgressStatus.Transcoding, (0, 30) },       // 转码：1-30%
        { ProgressStatus.ProtocolProcessing, (30, 35) },// 协议处理：31-35%
        { ProgressStatus.MediaCopy, (35, 99) },         // 媒体拷贝：36-99%
        { ProgressStatus.Finish, (99, 100) }            // 完成：99-100%
    };
    
    /// <summary>
    /// 按阶段规则计算当前总进度（核心工具方法）
    /// </summary>
    /// <param name="status">当前处理阶段</param>
    /// <param name="progress">阶段内部进度（0~100）</param>
    /// <returns>总进度（0~100）</returns>
    public static double CalculateOverallProgress(ProgressStatus status, double progress)
    {
        // Stage progress is clamped first, so -5 counts as 0 and 120 as 100.
        progress = Math.Max(0, Math.Min(100, progress));
        double overallProgress;

        // The stage's slice is scaled linearly. MediaCopy at 50 gives 35 + 0.5 × 64 = 67, and
        // Transcoding at 100 gives 30. A status missing from the table passes its own progress
        // through as the overall value.
        if (_progressRanges.TryGetValue(status, out var range))
        {
            double intervalLength = range.End - range.Start;
            overallProgress = range.Start + (progress / 100) * intervalLength;
        }
        else
        {
            overallProgress = progress;
        }

        overallProgress = Math.Max(0, Math.Min(100, overallProgress));
        return overallProgress;
    }

    /// <summary>
    /// 把文件从源路径拷贝到目标（U盘）目录下（分块拷贝）
    /// </summary>
    /// <param name="sourcePath">源文件路径</param>
    /// <param name="destPath">目标文件路径</param>
    /// <param name="progressCallback">分块拷贝进度回调（0~100，文件拷贝章节内部进度）</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>拷贝结果状态</returns>
    public static ResultStatus CopyFileToDesPath(string sourcePath, string destPath, 
        Action<double>? progressCallback, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing source fails before the destination is opened, so an existing destination
            // file is left untouched.
            if (!File.Exists(sourcePath))
            {
                NLogHelper.LogError($"sourcePath not exist Url={sourcePath}");
                return ResultStatus.Failed;
            }
            // 获取源文件总大小（用于计算进度）
            var sourceFileInfo = new FileInfo(sourcePath);
            long totalSize = sourceFileInfo.Length;

            // 确保目标目录存在
            string destDir = Path.GetDirectoryName(destPath)!;
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);

            // 分块拷贝核心逻辑
            using var sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var destStream = new FileStream(destPath, FileMode.Create, FileAccess.Write);
      
            // Progress is reported once per 10240-byte chunk: a 25600-byte file reports 40, 80 and
            // 100. A zero-byte file never enters the loop, so it reports no progress and returns
            // Success, leaving an empty destination.
            byte[] buffer = new byte[10240];
            int bytesRead;
            long totalCopied = 0;

            // 循环读取/写入，直到拷贝完成
            while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // 检测终止信号：如果被请求终止
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked after a chunk is read and before it is written. The
                    // destination stream is closed first so the partial file can be deleted.
                    destStream.Dispose(); // 释放目标流资源
                    FileHelper.TryDeleteFile(destPath); // 删除不完整文件
                    return ResultStatus.Canceled;
                }
                
                
                
                // 写入数据
                destStream.Write(buffer, 0, bytesRead);
                destStream.Flush(); // 强制写入磁盘，忽略缓存
                totalCopied += bytesRead;

                // 计算并上报拷贝进度
                double currentCopyProgress = (double)totalCopied/(double)totalSize * 100;
                progressCallback?.Invoke(currentCopyProgress);
            }
    
            return ResultStatus.Success;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"CopyFileToDesPath error", ex);
            
            // Any exception, whether from opening, reading or writing, removes the destination
            // file before Failed is returned.
            FileHelper.TryDeleteFile(destPath);
            return ResultStatus.Failed;
        }
    }

    /// <summary>
    /// 检查源文件是否有效（获取源文件大小）
    /// </summary>
    /// <param name="sourceFilePath">源文件路径</param>
    /// <param name="fileSize">输出：源文件大小（字节）</param>
    /// <returns>是否有效（文件存在且能获取大小）</returns>
    public static bool CheckSourceFileValid(string sourceFilePath, out long fileSize)
    {
        // fileSize stays 0 on every false return.
        fileSize = 0;
        if (!File.Exists(sourceFilePath))
        {
            NLogHelper.LogError($"源文件不存在: {sourceFilePath}");
            return false;
        }

        try
        {
            var fileInfo = new FileInfo(sourceFilePath);
            fileSize = fileInfo.Length;
            return true;
        }
        catch (IOException ex)
        {
            NLogHelper.LogError($"获取源文件大小失败（路径: {sourceFilePath}）", ex);
            return false;
        }
    }
    
    /// <summary>
    /// 检查目标路径磁盘（如U盘）剩余空间是否足够
    /// </summary>
    /// <param name="destFilePath">目标文件路径</param>
    /// <param name="requiredSize">需要的空间大小（字节）</param>
    /// <returns>是否空间足够（true=足够，false=不足或驱动器不可用）</returns>
    public static bool CheckTargetSpaceEnough(string destFilePath, long requiredSize)
    {
        //  3. 获取目标路径所在的驱动器根路径（如U盘的"E:\"）
        string? driveRootPath = Path.GetPathRoot(destFilePath);
        // A relative path has an empty root, so it is rejected here rather than resolved against
        // the current directory.
        if (string.IsNullOrEmpty(driveRootPath))
        {
            NLogHelper.LogError($"无法识别目标驱动器: {destFilePath}");
            return false;
        }

        //  4. 创建DriveInfo实例，获取驱动器信息
        DriveInfo drive;
        try
        {
            drive = new DriveInfo(driveRootPath);
        }
        catch (ArgumentException ex)
        {
            NLogHelper.LogError($"无效的目标驱动器路径: {destFilePath}", ex);
            return false;
        }

        //  5. 验证：驱动器是否可用（已挂载、可读写）
        if (!drive.IsReady)
        {
            NLogHelper.LogError($"目标驱动器不可用: {driveRootPath}（未就绪或未挂载）");
            return false;
        }

        //  6. 验证：剩余可用空间 vs 所需空间（核心逻辑）
        long availableFreeSpace = drive.AvailableFreeSpace;
        // Free space exactly equal to the required size counts as enough.
        if (requiredSize > availableFreeSpace)
        {
            NLogHelper.LogError($"目标磁盘空间不足！需要空间: {FormatSize(requiredSize)}，剩余空间: {FormatSize(availableFreeSpace)}，目标路径: {destFilePath}");
            return false;
        }

        return true;
    }
    
    
    /// <summary>
    /// 格式化：将字节数转为易读的大小
    /// </summary>
    /// <param name="bytes">字节数</param>
    /// <returns>格式化后的字符串</returns>
    private static string FormatSize(long bytes)
    {
        // Uses decimal units of 1000, not 1024. For example, 1,500,000 bytes prints as 1.50MB and
        // 999 bytes as 999B.
        if (bytes >= 1000 * 1000 * 1000) // 1GB
            return $"{bytes / (1000.0 * 1000 * 1000):F2}GB";
        if (bytes >= 1000 * 1000)        // 1MB
            return $"{bytes / (1000.0 * 1000):F2}MB";
        if (bytes >= 1000)               // 1KB
            return $"{bytes / 1000.0:F2}KB";
        return $"{bytes}B";               // 字节
    }
    
    #region 环境获取
    
    
    /// <summary>
    /// Appends the base folder unless the path already ends with that text. The test is a
    /// case-sensitive text match, not a folder-name match. An empty subFolder returns the base path
    /// itself.
    /// </summary>
    public static string GetImportPath(string importPath, string subFolder = "")
    {
        if (!importPath.EndsWith(_baseFolder))
        {
            importPath = Path.Combine(importPath, _baseFolder);
        }
        return Path.Combine(importPath, subFolder);
    }
    
    /// <summary>
    /// 获取导出路径
    /// </summary>
    public static string GetExportPath(string exportPath, string subFolder = "")
    {
        // Same suffix rule as GetImportPath. The folder is created if missing, and the base folder
        // path is returned.
        if (!exportPath.EndsWith(_baseFolder))
        {
            exportPath = Path.Combine(exportPath, _baseFolder);
        }
        if (!Directory.Exists(exportPath))
        {
            Directory.CreateDirectory(exportPath);
        }
        return exportPath;
    }

    
    #endregion
    
    #region 命名

    /// <summary>
    /// Names compare without regard to case. The chosen name is added to the caller's list, so
    /// later calls with the same list avoid it too.
    /// </summary>
    public static string GetUniqueProgramName(string programName, ref List<string> programNames)
    {
        //  2. 读所有已存在的节目名（转换成HashSet，提速+易用！）
        HashSet<string> existingNames = new HashSet<string>(programNames, StringComparer.OrdinalIgnoreCase);

        //  3. 判断节目名是否重复 → 拼接（核心逻辑！）
        var exportProgramName = programName;
        if (existingNames.Contains(exportProgramName))
        {
            var index = 1;
            do
            {
                // Example: "Show" with "show" already present becomes Show_ plus the localized
                // duplicate text plus 1. If that also exists, 2 is tried, and so on. The number
                // always joins the original name, not the previous attempt.
                exportProgramName = $"{programName}_{ResourceDictionaryManager.GetResource($"Program_DuplicateText")}{index++}";
                
            } while (existingNames.Contains(exportProgramName)); // 哪怕拼接后重复，继续加！
        }
        programNames.Add(exportProgramName);
        return exportProgramName;
    }

    #endregion
}
