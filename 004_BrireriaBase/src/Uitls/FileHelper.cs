/*
 * Static file and folder utilities. They cover existence checks, create, copy, move, rename,
 * delete, read and write, size and time queries, media duration through MediaToolkit,
 * extension-based media classification, network-path detection and an async wait until a file can
 * be read. Methods fail in different ways: some return false, 0, an empty array or string, some
 * log through NLogHelper or print to the console, and others let the IO exception reach the
 * caller, so each call site must know which kind it uses. Several methods build on each other:
 * IsEmptyDirectory uses GetFileNames and GetDirectories, ClearDirectory uses DeleteFile and
 * DeleteDirectory, and WaitForFile polls IsFileReadAvailable.
 */
using Config;

using MediaToolkit;
using MediaToolkit.Model;

using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models.Enum;
using System.Collections.Immutable;

namespace Brireria.Base.Uitls;

/// <summary>
/// 文件操纵类
/// </summary>
public static class FileHelper
{
    /// <summary>
    /// Extensions are lowercase and include the leading dot, the form Path.GetExtension returns.
    /// GetFileType tests the lists in this order: picture, video, gif, word, excel, ppt, table.
    /// </summary>
    public static readonly ImmutableList<string> PictureTypes = [".jpg", ".jpeg", ".png", ".ico", ".bmp", ".webp"];
    public static readonly ImmutableList<string> VideoTypes = [".mp4", ".avi", ".rmvb", ".flv", ".mkv", ".wmv", ".mov", ".3gp", ".dat", ".asf", ".webm", ".ts", ".vob", ".mpg", ".m4v"];
    public static readonly ImmutableList<string> Gif = [".gif"];
    public static readonly ImmutableList<string> Word = [".doc", ".docx"];
    public static readonly ImmutableList<string> Excel = [".xls", ".xlsx"];
    public static readonly ImmutableList<string> Ppt = [".ppt", ".pptx"];
    public static readonly ImmutableList<string> Table = [".table"];

    /// <summary>
    /// 检查是否是存在的文件夹路径
    /// </summary>
    /// <param name="directoryPath">目标路径</param>
    /// <returns></returns>
    public static bool IsExistDirectory(string directoryPath)
    {
        return Directory.Exists(directoryPath);
    }

    /// <summary>
    /// 检查文件是否存在
    /// </summary>
    /// <param name="filePath">目标文件</param>
    /// <returns></returns>
    public static bool IsExistFile(string filePath)
    {
        return File.Exists(filePath);
    }

    /// <summary>
    /// 是否为空文件夹
    /// </summary>
    /// <param name="directoryPath">目标路径</param>
    /// <returns></returns>
    public static bool IsEmptyDirectory(string directoryPath)
    {
        // GetFileNames throws FileNotFoundException for a missing folder, and the catch turns that
        // into false, so a missing folder counts as not empty.
        try
        {
            if (GetFileNames(directoryPath).Length > 0)
                return false;
            // True only when there are no files and no subfolders. GetDirectories yields an empty
            // array on any error, so a subfolder list that cannot be read counts as empty here.
            return GetDirectories(directoryPath).Length <= 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 文件夹中是否包含文件
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <param name="searchPattern">包含规则</param>
    /// <returns></returns>
    public static bool Contains(string directoryPath, string searchPattern)
    {
        try
        {
            // Top level only. A missing folder makes GetFileNames throw, which becomes false here;
            // a bad pattern makes GetFileNames return an empty array, which also gives false.
            return GetFileNames(directoryPath, searchPattern, false).Length != 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 文件夹中是否包含文件
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <param name="searchPattern">包含规则</param>
    /// <param name="isSearchChild">是否查询子文件夹</param>
    /// <returns></returns>
    public static bool Contains(string directoryPath, string searchPattern, bool isSearchChild)
    {
        try
        {
            // Searches subfolders only when isSearchChild is set.
            return GetFileNames(directoryPath, searchPattern, isSearchChild).Length != 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 创建文件夹
    /// </summary>
    /// <param name="directoryPath">目标路径</param>
    public static void CreateDirectory(string directoryPath)
    {
        // Directory.CreateDirectory also creates any missing parent folders along the way.
        if (!IsExistDirectory(directoryPath))
            Directory.CreateDirectory(directoryPath);
    }

    /// <summary>
    /// 创建文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    public static bool CreateFile(string filePath)
    {
        try
        {
            // An existing file is left untouched, and the method still returns true.
            if (!IsExistFile(filePath))
            {
                FileInfo file = new FileInfo(filePath);
                // Create returns an open stream, which is closed at once so the new empty file is
                // not left locked by this process.
                file.Create().Close();
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 创建文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="buffer">文件二进制流数据</param>
    public static bool CreateFile(string filePath, byte[] buffer)
    {
        try
        {
            // Any existing file is removed and recreated with exactly the bytes of buffer. Any
            // failure, including a null buffer, returns false.
            if (IsExistFile(filePath))
            {
                DeleteFile(filePath);
            }
            FileInfo file = new FileInfo(filePath);
            using (FileStream fs = file.Create())
            {
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 获取文件总行数
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static int GetLineCount(string filePath)
    {
        // Reads the whole file into memory. A missing file throws FileNotFoundException to the
        // caller.
        return File.ReadAllLines(filePath).Length;
    }

    /// <summary>
    /// 获取文件大小
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static long GetFileSize(string filePath)
    {
        try
        {
            // FileInfo.Length throws for a missing file. The error is printed to the console and 0
            // is returned, so 0 means either empty or unreadable.
            FileInfo file = new FileInfo(filePath);
            return file.Length;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return 0;
        }
    }

    /// <summary>
    /// 根据文件路径获取文件大小(KB)
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static double GetFileSizeByKB(string filePath)
    {
        FileInfo file = new FileInfo(filePath);
        // Integer division truncates before the conversion: 1536 bytes gives 1, and 1023 bytes
        // gives 0.
        return double.Parse((file.Length / 1024).ToString());
    }

    /// <summary>
    /// 根据文件路径获取文件大小(MB)
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static double GetFileSizeByMB(string filePath)
    {
        FileInfo file = new FileInfo(filePath);
        // Truncates at each step: 5,000,000 bytes / 1024 gives 4882, and / 1024 again gives 4.
        return double.Parse((file.Length / 1024 / 1024).ToString());
    }

    /// <summary>
    /// 获取文件夹中文件集
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <returns></returns>
    public static string[] GetFileNames(string directoryPath)
    {
        // Unlike GetDirectories, a missing folder throws FileNotFoundException here;
        // IsEmptyDirectory and Contains rely on catching it.
        if (!IsExistDirectory(directoryPath))
            throw new FileNotFoundException();
        return Directory.GetFiles(directoryPath);
    }

    /// <summary>
    /// 获取文件夹中文件集
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <param name="searchPattern">包含规则</param>
    /// <param name="isSearchChild">是否查询子文件夹</param>
    /// <returns></returns>
    public static string[] GetFileNames(string directoryPath, string searchPattern, bool isSearchChild)
    {
        if (!IsExistDirectory(directoryPath))
            throw new FileNotFoundException();
        try
        {
            // AllDirectories walks every subfolder when isSearchChild is true. Any error after the
            // existence check, such as access denied, yields an empty array.
            return Directory.GetFiles(directoryPath, searchPattern, isSearchChild ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// 获取文件夹中文件夹集
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <returns></returns>
    public static string[] GetDirectories(string directoryPath)
    {
        try
        {
            // Any error, including a missing folder, returns an empty array rather than throwing.
            return Directory.GetDirectories(directoryPath);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// 获取文件夹中文件夹集
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    /// <param name="searchPattern">包含规则</param>
    /// <param name="isSearchChild">是否查询子文件夹</param>
    /// <returns></returns>
    public static string[] GetDirectories(string directoryPath, string searchPattern, bool isSearchChild)
    {
        try
        {
            // isSearchChild picks AllDirectories or TopDirectoryOnly, the same way GetFileNames
            // does.
            return Directory.GetDirectories(directoryPath, searchPattern, isSearchChild ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
        catch
        {
            throw null!;
        }
    }

    /// <summary>
    /// 写入文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="content">写入内容</param>
    public static void WriteText(string filePath, string content)
    {
        // Overwrites an existing file or creates a new one; the containing folder must already
        // exist.
        File.WriteAllText(filePath, content);
    }

    /// <summary>
    /// 写入文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="content">写入内容</param>
    public static void AppendText(string filePath, string content)
    {
        // Appends to the end of the file, creating it when missing.
        File.AppendAllText(filePath, content);
    }

    /// <summary>
    /// 复制文件
    /// </summary>
    /// <param name="sourceFilePath">被复制文件路径</param>
    /// <param name="destFilePath">目标文件路径</param>
    public static bool Copy(string sourceFilePath, string destFilePath, bool overWrite = true)
    {
        // The destination folder is created first so File.Copy does not fail on a missing parent.
        // A bare file name has no folder part and skips this step.
        string? destDir = Path.GetDirectoryName(destFilePath);
        if (!string.IsNullOrWhiteSpace(destDir) && !Directory.Exists(destDir))
        {
            Directory.CreateDirectory(destDir);
        }
        try
        {
            // Failures are logged, not thrown. The result only reports whether a file exists at
            // destFilePath, so with overWrite false and an existing target it is true even though
            // nothing was copied.
            File.Copy(sourceFilePath, destFilePath, overWrite);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"文件{sourceFilePath}复制到{destFilePath}失败", ex);
        }
        return IsExistFile(destFilePath);
    }

    /// <summary>
    /// 移动文件 如果文件存在则覆盖
    /// </summary>
    /// <param name="sourceFilePath">被移动文件路径</param>
    /// <param name="descDirectoryPath">目标文件夹路径</param>
    public static void Move(string sourceFilePath, string descDirectoryPath)
    {
        string fileName = GetFileName(sourceFilePath);
        // Does nothing, and reports nothing, when the target folder is missing. The target is
        // joined with a backslash, e.g. C:\out and a.txt give C:\out\a.txt.
        if (IsExistDirectory(descDirectoryPath))
        {
            if (IsExistFile(descDirectoryPath + "\\" + fileName))
            {
                // An existing file of the same name is deleted first, since File.Move here does
                // not overwrite.
                DeleteFile(descDirectoryPath + "\\" + fileName);
            }
            File.Move(sourceFilePath, descDirectoryPath + "\\" + fileName);
        }
    }

    /// <summary>
    /// 将文件流转换为Byte数组
    /// </summary>
    /// <param name="stream">文件流</param>
    /// <returns>Byte数组</returns>
    public static byte[] StreamToBytes(Stream stream)
    {
        try
        {
            // Needs a stream with a known Length. An unseekable stream or a length beyond int
            // range throws inside the try and gives an empty array.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, int.Parse(stream.Length.ToString()));
            return bytes;
        }
        catch
        {
            return [];
        }
        finally
        {
            // The stream is closed in every case, so the caller's stream cannot be used after this
            // call.
            stream.Close();
        }
    }

    /// <summary>
    /// 将文件转换为Byte数组
    /// </summary>
    /// <param name="filePath">文件</param>
    /// <returns>数组</returns>
    public static byte[] FileToBytes(string filePath)
    {
        // GetFileSize returns 0 for both an empty and an unreadable file, so both give an empty
        // array here.
        long fileLength = GetFileSize(filePath);
        if (fileLength <= 0)
            return [];
        // A byte array is indexed by int, so files longer than int.MaxValue bytes are rejected
        // with IOException rather than partly read.
        if (fileLength > int.MaxValue)
            throw new IOException("文件过大，无法一次性读取到内存中: " + filePath);

        int total = (int)fileLength;
        byte[] bytes = new byte[total];
        FileInfo file = new FileInfo(filePath);
        using FileStream fs = file.Open(FileMode.Open);
        try
        {
            int totalRead = 0;
            // Read may return fewer bytes than asked, so the loop advances the offset until total
            // is reached or Read returns 0. For example, a 10,000-byte file might arrive as 4096,
            // 4096 and 1808 bytes.
            while (totalRead < total)
            {
                int n = fs.Read(bytes, totalRead, total - totalRead);
                if (n == 0)
                    break;
                totalRead += n;
            }
            return bytes;
        }
        catch
        {
            return [];
        }
        finally
        {
            fs.Close();
        }
    }

    /// <summary>
    /// 将文件转换为String字符串
    /// </summary>
    /// <param name="filePath">文件</param>
    /// <returns>字符串</returns>
    public static string FileToString(string filePath)
    {
        // This StreamReader constructor still detects a byte order mark, which overrides the given
        // encoding.
        return FileToString(filePath, System.Text.Encoding.Default);
    }

    /// <summary>
    /// 将文件转换为String字符串
    /// </summary>
    /// <param name="filePath">文件</param>
    /// <param name="encoding">编码</param>
    /// <returns>字符串</returns>
    public static string FileToString(string filePath, System.Text.Encoding encoding)
    {
        // The reader is created outside the try, so a missing file throws FileNotFoundException to
        // the caller; only read errors give an empty string.
        StreamReader sr = new StreamReader(filePath, encoding);
        try
        {
            return sr.ReadToEnd();
        }
        catch
        {
            return string.Empty;
        }
        finally
        {
            sr.Close();
        }
    }

    /// <summary>
    /// 获取文件名
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static string GetFileName(string filePath)
    {
        FileInfo file = new FileInfo(filePath);
        // Name is the last path segment with its extension, e.g. C:\a\b.txt gives b.txt.
        return file.Name;
    }

    /// <summary>
    /// 获取文件名(没有后缀名)
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static string GetFileNameNoExtension(string filePath)
    {
        FileInfo file = new FileInfo(filePath);
        // Cuts at the last dot: "a.b.mp4" gives "a.b".
        return Path.GetFileNameWithoutExtension(file.Name);
    }

    /// <summary>
    /// 获取文件扩展名
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static string GetExtension(string filePath)
    {
        FileInfo file = new FileInfo(filePath);
        // Extension keeps the leading dot and the original case, e.g. .MP4. A name without a dot
        // gives an empty string.
        return file.Extension;
    }

    /// <summary>
    /// 清空文件夹
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    public static void ClearDirectory(string directoryPath)
    {
        if (IsExistDirectory(directoryPath))
        {
            // Files go first, then each subfolder is removed recursively through DeleteDirectory.
            // The folder itself remains.
            string[] fileNames = GetFileNames(directoryPath);
            foreach (string fileName in fileNames)
            {
                DeleteFile(fileName);
            }
            string[] directoryNames = GetDirectories(directoryPath);
            foreach (string directoryName in directoryNames)
            {
                DeleteDirectory(directoryName);
            }
        }
    }

    /// <summary>
    /// 清空文件
    /// </summary>
    /// <param name="filePath"></param>
    public static void ClearFile(string filePath)
    {
        // File.Delete does not throw for a missing file, so this also creates a new empty file at
        // an unused path; the folder must exist.
        File.Delete(filePath);
        CreateFile(filePath);
    }

    /// <summary>
    /// 删除指定文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    public static void DeleteFile(string filePath)
    {
        // Missing files are ignored, but a locked or read-only file still throws.
        if (IsExistFile(filePath))
            File.Delete(filePath);
    }

    /// <summary>
    /// 尝试删除文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    public static void TryDeleteFile(string filePath)
    {
        try
        {
            // Same as DeleteFile, except any exception is logged and swallowed.
            DeleteFile(filePath);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("Delete file error", ex);
        }
    }

    /// <summary>
    /// 删除文件夹
    /// </summary>
    /// <param name="directoryPath">文件夹</param>
    public static void DeleteDirectory(string directoryPath)
    {
        // The recursive flag removes all contents. A missing folder is ignored.
        if (IsExistDirectory(directoryPath))
            Directory.Delete(directoryPath, true);
    }

    /// <summary>
    /// 删除目录下所有内容
    /// </summary>
    /// <param name="dir">文件夹</param>
    public static void DeleteFolder(string dir)
    {
        // Empties dir but keeps dir itself. A missing dir throws DirectoryNotFoundException.
        foreach (string file in Directory.GetFileSystemEntries(dir))
        {
            if (File.Exists(file))
            {
                FileInfo f = new FileInfo(file);
                // File.Delete refuses read-only files, so the flags are reset to Normal first. The
                // string test matches when ReadOnly is among the combined flags, e.g. "ReadOnly,
                // Archive".
                if (f.Attributes.ToString().IndexOf("ReadOnly") != -1)
                    f.Attributes = FileAttributes.Normal;
                File.Delete(file);// 直接删除其中的文件
            }
            else
            {
                DirectoryInfo d = new DirectoryInfo(file);
                // Recurses when the subfolder holds any files or folders.
                if (d.GetFileSystemInfos().Length != 0)
                {
                    DeleteFolder(d.FullName);// 递归删除子文件夹
                }
                // Non-recursive Directory.Delete needs an empty folder, which is why any contents
                // are cleared by the recursive call above.
                Directory.Delete(file);
            }
        }
    }

    /// <summary>
    /// 获取文件夹下指定文件类型的文件
    /// </summary>
    /// <param name="path">文件夹路径</param>
    /// <param name="extName">文件后缀，多个用:分隔开</param>
    /// <param name="lst">收集结果的List</param>
    /// <returns></returns>
    public static List<FileInfo> GetFileWithExt(string path, string extName, List<FileInfo> lst)
    {
        try
        {
            // Walks path and every subfolder, adding matches to lst and returning that same list.
            string[] dir = Directory.GetDirectories(path);  //文件夹列表
            DirectoryInfo fdir = new DirectoryInfo(path);
            FileInfo[] file = fdir.GetFiles();
            foreach (FileInfo f in file) //显示当前目录所有文件
            {
                // The test is a lowercased substring search of the file's dotted extension inside
                // extName, so extName should list dotted names such as .mp4:.jpg. Because it is a
                // substring search, a file ending in .jp also matches .jpg.
                if (f.Extension.Length > 0 && extName.ToLower().IndexOf(f.Extension.ToLower()) >= 0)
                {
                    lst.Add(f);
                }
            }

            foreach (string d in dir)
            {
                GetFileWithExt(d, extName, lst);    //递归
            }
            return lst;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("GetFileWithExt error", ex);

            // A failing subfolder is logged by its own call, and the parent ignores that call's
            // return value and continues. A failure at the top level returns a new empty list,
            // while lst keeps whatever was already added.
            return [];
        }
    }

    /// <summary>
    /// 判断指定文件是否正被使用
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool IsFileInUse(string fileName)
    {
        bool inUse = true;
        FileStream? fs = null;
        try
        {
            // Opening with FileShare.None fails while any other handle is open. Any failure,
            // including a missing file, is logged and reported as in use.
            fs = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            inUse = false;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("IsFileInUse error", ex);
        }
        finally
        {
            if (fs != null)
            {
                fs.Close();
            }
        }
        return inUse;
    }

    /// <summary>
    /// 复制文件夹
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="destinationPath"></param>
    public static void CopyFolder(string sourcePath, string destinationPath)
    {
        // Ordinal string comparison, so C:\a and C:\a\ count as different paths.
        if (string.Equals(sourcePath, destinationPath))
            return;
        // 检查源文件夹是否存在
        if (!Directory.Exists(sourcePath))
        {
            return;
        }

        // 创建目标文件夹
        if (!Directory.Exists(destinationPath))
        {
            Directory.CreateDirectory(destinationPath);
        }

        // 获取源文件夹中的所有文件
        string[] files = Directory.GetFiles(sourcePath);

        // 复制文件到目标文件夹
        foreach (string file in files)
        {
            string fileName = Path.GetFileName(file);
            string destPath = Path.Combine(destinationPath, fileName);
            // Existing files at the destination are overwritten, and extra files already there are
            // kept.
            File.Copy(file, destPath, true);
        }

        // 获取源文件夹中的所有子文件夹
        string[] subDirectories = Directory.GetDirectories(sourcePath);

        // 递归复制子文件夹
        foreach (string subDirectory in subDirectories)
        {
            string subDirectoryName = Path.GetFileName(subDirectory);
            string destPath = Path.Combine(destinationPath, subDirectoryName);
            // Each subfolder keeps its name under the destination and is created when the
            // recursive call begins.
            CopyFolder(subDirectory, destPath); // 递归调用复制子文件夹
        }
    }


    public static void RenameDirectory(string oldDirectoryName, string newDirectoryName)
    {
        if (Directory.Exists(oldDirectoryName))
        {
            // newDirectoryName is combined with the old folder's parent, so a bare name renames in
            // place; an absolute path is returned unchanged by Path.Combine, so the folder moves
            // there. An existing folder at the target is deleted first, with all its contents.
            string destinationPath = Path.Combine(Path.GetDirectoryName(oldDirectoryName)!, newDirectoryName);
            if (Directory.Exists(destinationPath))
            {
                Directory.Delete(destinationPath, true);
            }
            // Directory.Move requires source and destination on the same volume.
            Directory.Move(oldDirectoryName, destinationPath);
        }
        else
        {
            Console.WriteLine("原文件夹路径 " + oldDirectoryName + " 不存在");
        }
    }


    /// <summary>
    /// 检测转码中文件是否存在
    /// </summary>
    /// <returns></returns>
    public static bool IsExistVideoConvertFile(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return false;
        }
        // The full path comes from CommonFolderHelper.GetVideoConvertPath. Null or empty names
        // return false without that lookup.
        return File.Exists(CommonFolderHelper.GetVideoConvertPath(fileName));
    }

    public static void DeleteVideoConvertTempFile(string fileName)
    {
        try
        {
            // Any error while building the path or deleting is logged and swallowed.
            string path = CommonFolderHelper.GetVideoConvertPath(fileName, true);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("DeleteVideoConvertFile filepath=" + fileName + " error", ex);
        }
    }

    /// <summary>
    /// 重命名文件
    /// </summary>
    /// <param name="oldFilePath">旧文件路径</param>
    /// <param name="newFilePath">新文件路径</param>
    public static bool RenameFile(string oldFilePath, string newFilePath)
    {
        // 老文件名和新文件名是一样的 不需要重新命名 但是仍然返回true
        if (oldFilePath == newFilePath)
        {
            return true;
        }
        if (File.Exists(oldFilePath))
        {
            if (File.Exists(newFilePath))
            {
                // Renaming is copy then delete. An existing target is deleted first because this
                // File.Copy overload does not overwrite. If the old file cannot be deleted it
                // stays, and true is still returned.
                File.Delete(newFilePath);
            }
            File.Copy(oldFilePath, newFilePath);
            TryDeleteFile(oldFilePath);
            return true;
        }
        else
        {
            Console.WriteLine($"原文件路径 {oldFilePath} 不存在");
            return false;
        }
    }

    /// <summary>
    /// 获取文本文件的行数，文件不存在时返回 -1
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    public static int FileSize(string result)
    {
        // 检查文件是否存在
        if (!File.Exists(result))
        {
            return -1;
        }
        // Despite the name, this returns the line count, like GetLineCount, but gives -1 for a
        // missing file instead of throwing.
        return File.ReadAllLines(result).Length;
    }

    /// <summary>
    /// 获取文件时长
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns>文件时长</returns>
    public static TimeSpan GetFileDuration(string filePath)
    {
        try
        {
            // A missing file, metadata without a duration, and any MediaToolkit error all give
            // TimeSpan.Zero.
            if (!IsExistFile(filePath))
                return TimeSpan.Zero;

            var inputFile = new MediaFile { Filename = filePath };
            // The engine fills inputFile.Metadata and is disposed right after the read.
            using (var engine = new Engine())
            {
                engine.GetMetadata(inputFile);
            }

            return inputFile.Metadata?.Duration ?? TimeSpan.Zero;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("GetFileDuration: " + ex.Message);
            return TimeSpan.Zero;
        }
    }

    /// <summary>
    /// 获取文件类型
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <param name="isTable">是否为2.1h文件格式</param>
    /// <returns></returns>
    public static MediaStoreType GetFileType(string filePath, bool isTable = false)
    {
        // 获取文件后缀名
        string fileExtension = Path.GetExtension(filePath);
        // Path.GetExtension keeps the dot, so clip.MP4 becomes .mp4 after lowering, which is
        // listed in VideoTypes. The first list in the chain that matches wins.
        fileExtension = fileExtension.ToLower();
        if (string.IsNullOrEmpty(fileExtension))
        {
            return MediaStoreType.NONE;
        }
        else if (PictureTypes.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.PICTURE;
        }
        else if (VideoTypes.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.VIDEO;
        }
        else if (Gif.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.GIF;
        }
        else if (Word.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.WORD;
        }
        else if (Excel.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.EXCEL;
        }
        else if (Ppt.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.PPT;
        }
        else if (Table.ContainsIgnoreCase(fileExtension))
        {
            return MediaStoreType.Table;
        }
        return MediaStoreType.NONE;
    }

    /// <summary>
    /// 获取文件创建时间
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static DateTime GetFileCreationTime(string filePath)
    {
        if (File.Exists(filePath))
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // CreationTime is local time, while GetFileLastUpdateTime returns UTC. A missing file
            // gives DateTime.MinValue.
            return fileInfo.CreationTime;
        }
        else
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// 获取文件最后的修改时间
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static DateTime GetFileLastUpdateTime(string filePath)
    {
        if (File.Exists(filePath))
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // UTC, unlike GetFileCreationTime above.
            return fileInfo.LastWriteTimeUtc;
        }
        else
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// 给文件路径添加后缀字符
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="suffix"></param>
    /// <returns></returns>
    public static string AddSuffix(string filePath, string suffix)
    {
        // For example, C:\v\a.mp4 with _1 gives C:\v\a_1.mp4. A path with no folder part, such as
        // a.mp4, is returned unchanged without the suffix.
        string directory = Path.GetDirectoryName(filePath)!;
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
        string extension = Path.GetExtension(filePath);
        // 检查目录是否有效
        if (string.IsNullOrWhiteSpace(directory))
        {
            return filePath; // 返回原路径
        }
        // 使用Path.Combine来确保路径格式正确无误
        return Path.Combine(directory, fileNameWithoutExtension + suffix + extension);
    }

    /// <summary>
    /// 判断路径是否为 UNC 路径（\\server\share）或已映射的网络驱动器（如 Z:\）。
    /// 无法可靠判定的路径一律返回 false。
    /// </summary>
    public static bool IsUncOrNetworkMappedPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        path = path.Trim();

        // 形态1：已是 UNC 路径
        if (path.StartsWith(@"\\", StringComparison.Ordinal))
            return true;

        try
        {
            // 规范化（处理 "." "..", 相对路径、长路径前缀）
            var normalized = Path.GetFullPath(path);

            // 规范化后仍是 UNC
            if (normalized.StartsWith(@"\\", StringComparison.Ordinal))
                return true;

            // 形态2：映射驱动器（如 Z:\）
            string? root = Path.GetPathRoot(normalized);
            // An empty root leaves no drive to inspect, so the path is treated as not networked.
            if (string.IsNullOrEmpty(root))
                return false;

            var driveInfo = new DriveInfo(root);
            // Only DriveType.Network returns true; any other drive type returns false.
            return driveInfo.DriveType == DriveType.Network;
        }
        catch (ArgumentException ex)
        {
            NLogHelper.LogError(LogModuleType.General, "路径包含非法字符 ", ex);
            return false;
        }
        catch (NotSupportedException ex)
        {
            NLogHelper.LogError(LogModuleType.General, "路径格式无效 ", ex);
            return false;
        }
        catch (IOException ex)
        {
            NLogHelper.LogError(LogModuleType.General, "无法读取驱动器类型 ", ex);
            return false;
        }
    }

    /// <summary>
    /// Same behavior as IsUncOrNetworkMappedPath.
    /// </summary>
    public static bool IsNetworkPath(string? path) => IsUncOrNetworkMappedPath(path);

    /// <summary>
    /// 尝试快速判定文件是否具备最基础的读取条件。
    /// 内部使用：用于等待检测循环，不向调用方公开。
    /// </summary>
    private static bool IsFileReadAvailable(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
                return false;

            // With FileShare.Read the open fails while another handle has the file open for
            // writing, as with a file still being produced.
            using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            stream.Close();
            return true;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("IsFileAvailable " + filePath, ex);
            return false;
        }
    }

    /// <summary>
    /// 异步等待文件可用，
    /// 避免直接读取一个可能被占用或正在生成中的文件报错。
    /// <para>典型用法：<code>if (!await FileHelper.WaitForFile(path)) { /* 超时降级 */ }</code></para>
    /// </summary>
    /// <param name="filePath">待等待的文件路径。</param>
    /// <param name="timeout">最大等待时间，默认 5000ms。</param>
    /// <param name="checkInterval">检测间隔，默认 1000ms。</param>
    /// <param name="cancellationToken">外部取消令牌，用于上层超时取消。</param>
    /// <returns>文件最终是否可访问。</returns>
    public static async Task<bool> WaitForFile(
        string filePath,
        TimeSpan timeout = default,
        TimeSpan checkInterval = default,
        CancellationToken cancellationToken = default)
    {
        // default(TimeSpan) is zero, so passing TimeSpan.Zero also selects 5000 ms. The same holds
        // for checkInterval, which then gets 1000 ms.
        if (timeout == default) timeout = TimeSpan.FromMilliseconds(5000);
        if (checkInterval == default) checkInterval = TimeSpan.FromMilliseconds(1000);

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // With the defaults the file is probed at about 0, 1, 2, 3 and 4 seconds, then once more
        // after the loop, so a file freed right at the deadline is still reported ready.
        while (stopwatch.Elapsed < timeout)
        {
            // Cancellation throws OperationCanceledException, here or from Task.Delay, instead of
            // returning false.
            cancellationToken.ThrowIfCancellationRequested();
            if (IsFileReadAvailable(filePath)) return true;
            await Task.Delay(checkInterval, cancellationToken);
        }

        return IsFileReadAvailable(filePath);
    }
}
