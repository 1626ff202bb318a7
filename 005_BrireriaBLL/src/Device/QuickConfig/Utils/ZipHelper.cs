/*
 * Writes and reads the ZIP packages used by quick config. Both CreateZipFile overloads replace any
 * archive already at the path and write text entries as UTF-8. The second overload also copies a
 * directory's top-level files into the archive root as raw bytes. ExtractZipFile unpacks into a
 * folder, enforcing limits on entry count, total size and compression ratio, and refuses any entry
 * whose path would resolve outside that folder. The other methods read one entry as text, list the
 * file entries, or check that an archive can be opened.
 */
using System.IO.Compression;
using System.Text;

namespace Brireria.Bll.Device.QuickConfig.Utils
{
    /// <summary>
    /// ZIP压缩包操作工具类
    /// </summary>
    public static class ZipHelper
    {

        /// <summary>
        /// 创建ZIP压缩包
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <param name="files">要压缩的文件字典（文件名 -> 内容）</param>
        public static void CreateZipFile(string zipPath, Dictionary<string, string> files)
        {
            if (string.IsNullOrEmpty(zipPath))
            {
                throw new ArgumentNullException(nameof(zipPath));
            }

            // An empty dictionary is rejected, so this overload never writes an archive with no
            // entries.
            if (files == null || files.Count == 0)
            {
                throw new ArgumentException("文件列表不能为空", nameof(files));
            }

            // 确保目录存在
            string directory = Path.GetDirectoryName(zipPath);
            // Only the zip file's parent folder is created. A bare file name has no directory part
            // and lands in the current directory.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // 删除已存在的ZIP文件
            if (File.Exists(zipPath))
            {
                // ZipArchiveMode.Create needs a file that does not exist yet, so any earlier
                // archive is removed first.
                File.Delete(zipPath);
            }

            // 创建ZIP文件并直接添加文件
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, string> file in files)
                {
                    // Dictionary keys become entry names as given, so a key such as "a/b.json"
                    // produces a nested entry path. The keys are unique because they come from a
                    // dictionary.
                    ZipArchiveEntry entry = archive.CreateEntry(file.Key);
                    using (Stream entryStream = entry.Open())
                    {
                        // Encoding.UTF8 writes a byte-order mark at the start of each text entry.
                        // ReadFileFromZip's UTF-8 reader skips it again.
                        using (StreamWriter writer = new StreamWriter(entryStream, Encoding.UTF8))
                        {
                            writer.Write(file.Value);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 创建包含文件和附加目录的ZIP压缩包（目录会被压平，所有文件直接放在ZIP根目录）
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <param name="files">直接添加的文件（文件名 -> 内容）</param>
        /// <param name="directoryPath">要添加的目录路径（目录下的文件会被压平到ZIP根目录）</param>
        public static void CreateZipFile(string zipPath, Dictionary<string, string> files, string directoryPath)
        {
            // 辅助函数：收集目录下所有文件
            Dictionary<string, byte[]> getAllFilesFromDirectory(string dirPath)
            {
                Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
                // A null, empty or missing directory gives an empty dictionary, so the archive
                // then holds only the text entries.
                if (!string.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath))
                {
                    // GetFiles without a search option lists top-level files only, so subfolders
                    // and their contents are left out.
                    string[] directoryFiles = Directory.GetFiles(dirPath);
                    foreach (string file in directoryFiles)
                    {
                        string fileName = Path.GetFileName(file);
                        // Entries are keyed by bare file name, which is how the folder is
                        // flattened into the zip root.
                        result[fileName] = File.ReadAllBytes(file);
                    }
                }
                return result;
            }

            // The directory's files are read fully into memory before any existing archive is
            // deleted. Unlike the first overload, this one does no argument checks, so an empty
            // files dictionary is allowed here.
            Dictionary<string, byte[]> directoryFiles = getAllFilesFromDirectory(directoryPath);

            // 确保目录存在
            string directory = Path.GetDirectoryName(zipPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // 删除已存在的ZIP文件
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            // 创建ZIP文件并直接添加所有文件（目录被压平）
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // 先添加文本文件
                foreach (KeyValuePair<string, string> file in files)
                {
                    // Text entries are written before directory files. Nothing merges a directory
                    // file with a text entry of the same name; each call creates its own entry.
                    ZipArchiveEntry entry = archive.CreateEntry(file.Key);
                    using (Stream entryStream = entry.Open())
                    {
                        using (StreamWriter writer = new StreamWriter(entryStream, Encoding.UTF8))
                        {
                            writer.Write(file.Value);
                        }
                    }
                }

                // 添加目录下的文件（直接放在ZIP根目录，不包含目录结构）
                foreach (KeyValuePair<string, byte[]> file in directoryFiles)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(file.Key);
                    using (Stream entryStream = entry.Open())
                    {
                        // The bytes are copied unchanged, with no re-encoding, so binary files
                        // keep their exact content.
                        entryStream.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 解压ZIP文件到指定目录
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <param name="extractPath">解压目标目录</param>
        public static void ExtractZipFile(string zipPath, string extractPath)
        {
            if (string.IsNullOrEmpty(zipPath))
            {
                throw new ArgumentNullException(nameof(zipPath));
            }

            if (!File.Exists(zipPath))
            {
                throw new FileNotFoundException($"ZIP文件不存在: {zipPath}");
            }

            if (string.IsNullOrEmpty(extractPath))
            {
                throw new ArgumentNullException(nameof(extractPath));
            }

            // 确保目标目录存在
            if (!Directory.Exists(extractPath))
            {
                // The folder is created before GetFullPath is used, so the containment check below
                // compares against a real location.
                Directory.CreateDirectory(extractPath);
            }

            // 规范化目标目录路径（防止路径遍历攻击）
            string normalizedExtractPath = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Zip Bomb 防护参数
            long totalUncompressedSize = 0;        // 总解压大小
            // Only file entries are counted, because directory entries are skipped before this is
            // incremented.
            int totalEntryCount = 0;               // 总条目数
            // The total is the sum of declared uncompressed sizes across all file entries, capped
            // at 10 GiB.
            const long MaxTotalSize = 10L * 1024 * 1024 * 1024;  // 最大总大小 10GB
            const int MaxEntryCount = 100000;     // 最大条目数 10万
            // The ratio is checked per entry. For example, 1,000,000 bytes stored in 5,000 gives
            // 200, which is above 100 and rejected.
            const long MaxCompressionRatio = 100; // 最大压缩比 100:1

            // 解压ZIP文件
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // 跳过目录条目
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;
                    }

                    totalEntryCount++;

                    // 检查条目总数
                    if (totalEntryCount > MaxEntryCount)
                    {
                        throw new InvalidOperationException($"ZIP 文件包含的条目过多，可能存在 Zip Bomb 风险，已停止解压。总条目数: {totalEntryCount}");
                    }

                    // Both sizes come from the archive's own entry headers and are checked before
                    // the entry is written.
                    long uncompressedSize = entry.Length;
                    long compressedSize = entry.CompressedLength;

                    // The total grows with each entry, so the limit trips on the first entry that
                    // pushes it over. Entries extracted before that stay on disk.
                    totalUncompressedSize += uncompressedSize;

                    // 检查总大小
                    if (totalUncompressedSize > MaxTotalSize)
                    {
                        throw new InvalidOperationException($"ZIP 文件解压后数据量过大，可能存在 Zip Bomb 风险，已停止解压。总大小: {totalUncompressedSize} 字节");
                    }

                    // 检查压缩比（防止通过高压缩比进行攻击）
                    if (compressedSize > 0)
                    {
                        // An entry with a compressed length of 0 skips this check, which also
                        // avoids dividing by zero.
                        double compressionRatio = (double)uncompressedSize / compressedSize;
                        if (compressionRatio > MaxCompressionRatio)
                        {
                            throw new InvalidOperationException($"检测到可疑的高压缩比条目，可能存在 Zip Bomb 风险，已停止解压。条目: {entry.FullName}, 压缩比: {compressionRatio:F2}");
                        }
                    }

                    // 安全检查：规范化路径，防止路径遍历攻击
                    string normalizedEntryName = entry.FullName.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);

                    // 检查路径是否包含路径遍历字符
                    if (normalizedEntryName.Contains("..") ||
                        System.IO.Path.IsPathRooted(normalizedEntryName))
                    {
                        // The text test refuses any name containing two dots anywhere, even
                        // "a..b.json", and any rooted path.
                        throw new InvalidOperationException($"检测到非法路径，拒绝解压: {entry.FullName}");
                    }

                    // 构建目标文件路径并规范化
                    string destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));

                    // 安全检查：确保目标路径在目标目录内（双重验证）
                    if (!destinationPath.StartsWith(normalizedExtractPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                        !destinationPath.Equals(normalizedExtractPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // The resolved path must start with the target folder plus a separator, so
                        // a sibling such as "out2" does not pass as "out". The comparison ignores
                        // case.
                        throw new InvalidOperationException($"检测到非法路径遍历，拒绝解压: {entry.FullName}");
                    }

                    // 确保目标目录存在
                    string destinationDir = Path.GetDirectoryName(destinationPath);
                    if (!string.IsNullOrEmpty(destinationDir))
                    {
                        // CreateDirectory does nothing if the folder already exists. It is needed
                        // for nested entries, whose folders have no entry of their own. An
                        // existing file at the destination is overwritten.
                        Directory.CreateDirectory(destinationDir);
                    }
                    // 解压文件
                    entry.ExtractToFile(destinationPath, overwrite: true);
                }
            }
        }

        /// <summary>
        /// 从ZIP文件中读取指定文件
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <param name="entryName">ZIP条目名称（相对路径）</param>
        /// <returns>文件内容</returns>
        public static string ReadFileFromZip(string zipPath, string entryName)
        {
            if (string.IsNullOrEmpty(zipPath))
            {
                throw new ArgumentNullException(nameof(zipPath));
            }

            if (!File.Exists(zipPath))
            {
                throw new FileNotFoundException($"ZIP文件不存在: {zipPath}");
            }

            if (string.IsNullOrEmpty(entryName))
            {
                throw new ArgumentNullException(nameof(entryName));
            }

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                // GetEntry needs the exact stored entry name, with forward slashes as written in
                // the archive, and returns null when nothing matches.
                ZipArchiveEntry entry = archive.GetEntry(entryName);
                if (entry == null)
                {
                    throw new FileNotFoundException($"ZIP文件中未找到文件: {entryName}");
                }

                using (Stream entryStream = entry.Open())
                {
                    using (StreamReader reader = new StreamReader(entryStream, Encoding.UTF8))
                    {
                        // The whole entry is decoded as UTF-8 text, so this suits the JSON entries
                        // and not the binary files added from a directory.
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// 获取ZIP文件中的所有文件列表
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <returns>文件列表（相对路径）</returns>
        public static List<string> GetFileListFromZip(string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath))
            {
                throw new ArgumentNullException(nameof(zipPath));
            }

            if (!File.Exists(zipPath))
            {
                throw new FileNotFoundException($"ZIP文件不存在: {zipPath}");
            }

            List<string> fileList = new List<string>();

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Folder entries are left out, and the full relative names are returned in
                    // archive order.
                    if (!string.IsNullOrEmpty(entry.Name))
                    {
                        fileList.Add(entry.FullName);
                    }
                }
            }

            return fileList;
        }

        /// <summary>
        /// 验证ZIP文件是否有效
        /// </summary>
        /// <param name="zipPath">ZIP文件路径</param>
        /// <returns>是否有效</returns>
        public static bool ValidateZipFile(string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
            {
                return false;
            }

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    // Only opening the archive and reading its entry table is tested. Entry
                    // contents are not decompressed or checked.
                    return true;
                }
            }
            catch
            {
                // Any exception while opening counts as invalid, and no error detail is passed on.
                return false;
            }
        }
    }
}
