/*
 * Holds one extracted .cfg ZIP package and its parsed metadata.json. OpenAsync validates the file,
 * extracts it into a fresh folder under the system temp path, reads the metadata, and only then
 * returns an instance. If any step after the folder is created fails, the folder is deleted and
 * the exception is rethrown, so the caller disposes only a workspace it actually received. One
 * instance can serve several imports and retries, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Bll.Device.QuickConfig.Utils;
using ZipHelper = Brireria.Bll.Device.QuickConfig.Utils.ZipHelper;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device.QuickConfig.Batch
{
    /// <summary>
    /// 单份 .cfg 的解压工作区包装（供批量重试复用）
    /// </summary>
    public sealed class QuickConfigImportWorkspace : IDisposable
    {
        public string SourceFilePath { get; }
        public string TempDir { get; }
        public ConfigMetadata Metadata { get; }

        private QuickConfigImportWorkspace(string sourceFilePath, string tempDir, ConfigMetadata metadata)
        {
            SourceFilePath = sourceFilePath;
            TempDir = tempDir;
            Metadata = metadata;
        }

        /// <summary>
        /// 打开并解压 .cfg 包（后台 IO + ZIP 解压）
        /// </summary>
        public static async Task<QuickConfigImportWorkspace> OpenAsync(
            string filePath,
            CancellationToken cancellationToken = default)
        {
            // An empty path also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("配置文件不存在: " + filePath);
            }

            // Validation runs before the temp folder exists, so a corrupted file leaves nothing to
            // clean up.
            if (!ZipHelper.ValidateZipFile(filePath))
            {
                throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrFileCorrupted"));
            }

            // The GUID subfolder keeps concurrent opens from sharing or overwriting each other's
            // files.
            string tempDir = Path.Combine(Path.GetTempPath(), "QuickConfig", Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try
            {
                // Extraction runs on the thread pool. The token only prevents the work from
                // starting and does not stop an extraction already in progress.
                await Task.Run(() => ZipHelper.ExtractZipFile(filePath, tempDir), cancellationToken)
                    .ConfigureAwait(false);

                var metadataPath = Path.Combine(tempDir, "metadata.json");
                if (!File.Exists(metadataPath))
                {
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMissingMetadata"));
                }

                var metadataJson = await File.ReadAllTextAsync(metadataPath, Encoding.UTF8, cancellationToken)
                    .ConfigureAwait(false);
                // A null parse result is handled below. A malformed JSON exception falls to the
                // catch and leads to the same cleanup.
                var metadata = iJsonConvert.DeserializeObject<ConfigMetadata>(metadataJson);

                if (metadata == null)
                {
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMetadataParseFailed"));
                }

                return new QuickConfigImportWorkspace(filePath, tempDir, metadata);
            }
            catch (Exception ex)
            {
                // A cleanup failure is logged together with the original message, and the bare
                // throw then rethrows the original exception with its stack.
                if (Directory.Exists(tempDir))
                {
                    try
                    {
                        Directory.Delete(tempDir, true);
                    }
                    catch (Exception cleanupEx)
                    {
                        NLogHelper.LogError(
                            $"QuickConfig 解压失败后的临时目录清理失败: {tempDir}，原始异常: {ex.Message}",
                            cleanupEx);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Deletion errors are only logged as a warning. The existence check makes repeated calls
        /// harmless.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(TempDir))
            {
                try
                {
                    Directory.Delete(TempDir, true);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogWarn("清理快速配置临时目录失败: " + ex.Message);
                }
            }
        }
    }
}
