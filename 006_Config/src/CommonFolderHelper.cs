/*
 * Resolves the file and folder locations the app uses, under either the per-user local application
 * data folder or the program's startup directory, and creates any missing directory as a side
 * effect of each lookup. Paths form a fixed tree: the data root holds LogFiles, Config,
 * UpgradePackage and Cache, and most getters and GetXxxPath methods build on Config or Cache. The
 * root folder name is read from CommonAppConfig on every access, so OEM and version settings there
 * must be applied before the first lookup, or earlier directories end up under another root.
 * Nothing is cached, so each call checks the disk again.
 */
using System;
using System.IO;

namespace Config
{
    /// <summary>
    /// 公共文件管理类
    /// </summary>
    public static class CommonFolderHelper
    {
        /// <summary>
        /// 文件夹:Media, 素材文件
        /// </summary>
        private const string SubFolderMedias = "Medias";
        /// <summary>
        /// 文件夹:Audio, 音频文件
        /// </summary>
        private const string SubFolderAudio = "Audio";
        /// <summary>
        /// 文件夹:Thumbnail, 缩略图文件
        /// </summary>
        public const string SubFolderThumbnail = "Thumbnail";

        /// <summary>
        /// 文件夹:Publish, 节目发布保存的临时文件,下载到设备端
        /// </summary>
        private const string SubFolderPublish = "Publish";

        /// <summary>
        /// 文件夹：VideoConvertFile，转视频格式的临时文件
        /// </summary>
        private const string SubFolderVideoConvertFile = "VideoConvertFile";
        /// <summary>
        /// 文件夹：VideoConvertFileTemp，转视频格式的临时文件中间文件
        /// </summary>
        private const string SubFolderVideoConvertFileTemp = "VideoConvertFileTemp";

        /// <summary>
        /// 文件夹：视频分割临时文件
        /// </summary>
        private const string SubFolderVideoSplitFileTemp = "VideoSplitFileTemp";
        /// <summary>
        /// 文件夹：视频分割
        /// </summary>
        private const string SubFolderVideoSplitFile = "VideoSplitFile";


        /// <summary>
        /// 文件夹：视频拼接临时文件
        /// </summary>
        private const string SubFolderVideoSpliceFileTemp = "VideoSpliceFileTemp";
        /// <summary>
        /// 文件夹：视频拼接
        /// </summary>
        private const string SubFolderVideoSpliceFile = "VideoSpliceFile";

        /// <summary>
        /// 电源策略
        /// </summary>
        private const string SubFolderPowerPolicy = "PowerPolicy";
        /// <summary>
        /// Public so callers can refer to the file name on its own; GetPowerPolicy appends it to
        /// the PowerPolicy folder.
        /// </summary>
        public const string PowerPolicyFileName = "PowerPolicy.json";

        /// <summary>
        /// 文件夹：OfficeMedia
        /// </summary>
        private const string SubFolderMedias_OfficeMedia = "OfficeMedia";

        /// <summary>
        /// 默认数据保存目录
        /// </summary>
        public static string DefaultAppDataFolder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CommonAppConfig.DefaultAppDataFolderName); } }

        /// <summary>
        /// 启动目录路径
        /// </summary>
        public static string DefaultStartupFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>
        /// 配置文件
        /// </summary>
        public const string SupportSensorConfigFileName = "supportSensorConfig.json";

        /// <summary>
        /// 软件设置文件
        /// </summary>
        public const string SoftwareConfigFileName = "SoftwareConfig.json";

        /// <summary>
        /// 硬件日志下载工具
        /// </summary>
        public const string HardwaireLogDownloadName = "HardwaireLogDownloadConfig.json";

        /// <summary>
        /// 日志文件路径
        /// </summary>
        public static string LogFilesFolder
        {
            get
            {
                // Folder getters call CreateFolderIfNotExist in folder mode, so they return the
                // combined path itself once the directory exists; every read touches the file
                // system.
                return CreateFolderIfNotExist(Path.Combine(DefaultAppDataFolder, "LogFiles"));
            }
        }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static string ConfigFolder
        {
            get
            {
                // Config is the parent of most other data folders, so reading any of them first
                // creates Config and then the child.
                return CreateFolderIfNotExist(Path.Combine(DefaultAppDataFolder, "Config"));
            }
        }

        /// <summary>
        /// 下载的升级包存储路径
        /// </summary>
        public static string UpgradePackageFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(DefaultAppDataFolder, "UpgradePackage"));
            }
        }

        /// <summary>
        /// 文件缓存路径
        /// </summary>
        private static string CacheFolder
        {
            get
            {
                // Private, so outside code reaches the cache only through the GetXxxCache methods
                // and the video path helpers, which add their own subfolders.
                return CreateFolderIfNotExist(Path.Combine(DefaultAppDataFolder, "Cache"));
            }
        }


        /// <summary>
        /// 素材文件。
        /// </summary>
        public static string MediaFolder
        {
            get
            {
                // This Config\Media folder is separate from the Config\Medias folder that
                // GetMediaPath and GetMediasThumbnailPath build on.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Media"));
            }
        }

        /// <summary>
        /// AiMedia文件。
        /// </summary>
        public static string AiMediaFolder
        {
            get
            {
                // GetAiMediaPath builds on this folder and adds an optional subfolder and a file
                // name.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "AiMedia"));
            }
        }

        /// <summary>
        /// WebView2 用户数据（虚拟摄像头链路等，避免留在用户 Local 根目录）。
        /// </summary>
        public static string WebView2DataFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "WebView2Data"));
            }
        }

        /// <summary>
        /// 表格文件。CreateTable复制创建的表格文件储存的路径
        /// </summary>
        public static string TableMediaFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "TableMedia"));
            }
        }

        /// <summary>
        /// 表格文件。创建新表格
        /// </summary>
        public static string TableMediaFolderCreate
        {
            get
            {
                // Reading this first evaluates TableMediaFolder, so Config, TableMedia and
                // CreateTable are each created in turn if missing.
                return CreateFolderIfNotExist(Path.Combine(TableMediaFolder, "CreateTable"));
            }
        }

        /// <summary>
        /// 表格文件。复制本地表格
        /// </summary>
        public static string TableMediaFolderCopy
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(TableMediaFolder, "CopyTable"));
            }
        }

        /// <summary>
        /// Office文档生成的图片的存储路径
        /// </summary>
        public static string OfficeImagesFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "OfficeImages"));
            }
        }

        /// <summary>
        /// HID传感器配置文件的存储路径
        /// </summary>
        public static string SensorConfigFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "SensorConfig"));
            }
        }

        /// <summary>
        /// 临时目录
        /// </summary>
        public static string TempFolder
        {
            get
            {
                // Temp lives under Config rather than Cache, so none of the cache helpers resolve
                // to it.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Temp"));
            }
        }


        /// <summary>
        /// 节目Thumbnail缩略图文件夹
        /// </summary>
        public static string ProgramThumbnailFolder
        {
            get
            {
                // Config\ProgramThumbnail is a separate folder; GetProgramThumbnailPath writes to
                // Config\Thumbnail instead.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "ProgramThumbnail"));
            }
        }


        /// <summary>
        /// NoSql数据库
        /// </summary>
        public static string DataBaseMediaFolder
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "DataBaseMedia"));
            }
        }

        /// <summary>
        /// 开机动画路径
        /// </summary>
        public static string BootAnimationPath
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "BootAnimationPath"));
            }
        }

        /// <summary>
        /// 开机预置图路径
        /// </summary>

        public static string BootPresetPicPath
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "BootPresetPicPath"));
            }
        }


        /// <summary>
        /// 本地断网图片数据路径
        /// </summary>

        public static string OfflinePicturePath
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "OfflinePicture"));
            }
        }

        /// <summary>
        /// 数据库数据文件存储目录
        /// </summary>
        public static string DbPath
        {
            get
            {
                // Passing false makes the helper create only the parent DB folder; the return
                // value is the full path to DBV2.sqlite, and the file itself is not created here.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "DB","DBV2.sqlite"), false);
            }
        }

        /// <summary>
        /// 数据库数据-文件目录
        /// </summary>
        public static string DbFolder
        {
            get
            {
                // Resolves to the same Config\DB folder that holds the DbPath file.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "DB"));
            }
        }

        /// <summary>
        /// 布局模板边框边框路径
        /// </summary>
        public static string LayoutBorderPath
        {
            get
            {
                // File mode again: Config\Program is created and LayoutBorder.json is only named,
                // so the file may not exist yet.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Program", "LayoutBorder.json"), false);
            }
        }

        /// <summary>
        /// 媒体内容文件列表
        /// </summary>
        public static string MediumFileItemPath
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Program", "MediumFileItem.json"), false);
            }
        }

        /// <summary>
        /// 升级配置文件的存放路径
        /// </summary>
        public static string OtaUrlPath
        {
            get
            {
                // Startup-relative paths create their subfolder under the application base
                // directory, not under the user data root.
                return GetStartupPath("OtaUrl.json", "Config");
            }
        }



        /// <summary>
        /// 节目编辑右键菜单纹理图片显示
        /// </summary>
        public static string TexturePath
        {
            get
            {
                return GetStartupPath("texture1.jpg", "Images");
            }
        }

        /// <summary>
        /// HDMI默认图片路径
        /// </summary>
        public static string HdmiImagePath
        {
            get
            {
                return GetStartupPath("PlaceholderPictureHDMI.png", "Image/Common");
            }
        }

        /// <summary>
        /// 默认的配置文件路径
        /// </summary>
        public static string DefaultSupportSensorPath
        {
            get
            {
                // The default sensor config is read from the Config folder next to the program,
                // while SensorConfigFolder sits under the user data Config folder.
                return GetStartupPath(SupportSensorConfigFileName, "Config");
            }
        }

        /// <summary>
        /// 最后配置的语言: 目录：config/language/LastLangConfig.txt/程序中需要根据当前语言加载对应的资源
        /// </summary>
        public static string LastLanConfigFile
        {
            get
            {
                // Both language files share Config\Language; only that folder is created, so the
                // text file may not exist yet.
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Language", "LastLangConfig.txt"), false);
            }
        }

        /// <summary>
        /// 安装时配置的语言: 目录：config/language/InstallLangConfig.txt/安装时候作为初始化加载的最后配置的语言
        /// </summary>
        public static string InstallLanConfigFile
        {
            get
            {
                return CreateFolderIfNotExist(Path.Combine(ConfigFolder, "Language", "InstallLangConfig.txt"), false);
            }
        }

        /// <summary>
        /// 获取日志文件的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetLogFilesPath(string fileName, string subFolderPath = "")
        {
            // An empty subFolderPath keeps the file directly in LogFiles; otherwise the subfolder
            // is created first, so ("a.log", "x") gives LogFiles\x\a.log.
            return Path.Combine(CreateFolderIfNotExsit(LogFilesFolder, subFolderPath), fileName);
        }
        

        /// <summary>
        /// 获取AUDIO文件的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetAudioPath(string fileName, string subFolderPath = "")
        {
            // Path.Combine drops an empty second part, so GetAudioPath("b.mp3") resolves to
            // Config\Audio\b.mp3.
            return GetConfigPath(fileName, Path.Combine(SubFolderAudio, subFolderPath));
        }

        /// <summary>
        /// 获取素材缩略图的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetMediasThumbnailPath(string fileName, string subFolderPath = "")
        {
            // Media thumbnails sit in Config\Medias\Thumbnail, which is separate from the
            // Config\Thumbnail folder used by GetThumbnailPath.
            return GetConfigPath(fileName, Path.Combine(SubFolderMedias, SubFolderThumbnail, subFolderPath));
        }

        /// <summary>
        /// 获取素材文件的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetMediaPath(string fileName, string subFolderPath = "")
        {
            return GetConfigPath(fileName, Path.Combine(SubFolderMedias, subFolderPath));
        }


        /// <summary>
        /// 获取发布节目文件的路径（用于下载到设备）
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetPublishPath(string fileName, string subFolderPath = "")
        {
            return GetConfigPath(fileName, Path.Combine(SubFolderPublish, subFolderPath));
        }

        /// <summary>
        /// 获取缩略图的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetThumbnailPath(string fileName, string subFolderPath = "")
        {
            return GetConfigPath(fileName, Path.Combine(SubFolderThumbnail, subFolderPath));
        }


        /// <summary>
        /// 获取节目缩略图路径
        /// </summary>
        /// <param name="programUuid"></param>
        /// <returns></returns>
        public static string GetProgramThumbnailPath(string programUuid)
        {
            // Uses Config\Thumbnail, the same folder as GetThumbnailPath, and not
            // ProgramThumbnailFolder; the uuid becomes the file name with no extension added.
            return Path.Combine(CreateFolderIfNotExsit(ConfigFolder, SubFolderThumbnail), programUuid);
        }

        /// <summary>
        /// 获取电源策略的路径
        /// </summary>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetPowerPolicy(string subFolderPath = "")
        {
            // The file name is fixed, so GetPowerPolicy("x") gives
            // Config\PowerPolicy\x\PowerPolicy.json and GetPowerPolicy() gives
            // Config\PowerPolicy\PowerPolicy.json.
            return GetConfigPath(PowerPolicyFileName, Path.Combine(SubFolderPowerPolicy, subFolderPath));
        }

        /// <summary>
        /// 获取启动目录下文件全路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetStartupPath(string fileName, string subFolderPath = "")
        {
            // The base is the AppDomain base directory; with an empty subfolder the file sits
            // directly in it.
            return Path.Combine(CreateFolderIfNotExsit(DefaultStartupFolder, subFolderPath), fileName);
        }


        /// <summary>
        /// 获取配置目录下文件全路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetConfigPath(string fileName, string subFolderPath = "")
        {
            // Shared base for the Audio, Medias, Publish, Thumbnail and PowerPolicy helpers: the
            // subfolder under Config is created, then the file name is appended without creating
            // the file.
            return Path.Combine(CreateFolderIfNotExsit(ConfigFolder, subFolderPath), fileName);
        }


        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="folderPath">文件夹目录</param>
        /// <param name="subFolder">文件夹名</param>
        private static string CreateFolderIfNotExsit(string folderPath, string subFolder)
        {
            string completePath = folderPath;
            // Path.Combine returns its second part when that part is rooted, so an absolute
            // subFolder replaces folderPath entirely.
            if (!string.IsNullOrEmpty(subFolder))
                completePath = Path.Combine(folderPath, subFolder);

            // Unlike CreateFolderIfNotExist, this returns the folder rather than a file path and
            // has no empty-input guard; callers append the file name themselves.
            if (!Directory.Exists(completePath))
                Directory.CreateDirectory(completePath);
            return completePath;
        }

        /// <summary>
        /// Cache/TextImages文本图片缓存，文件夹名TextImages
        /// </summary>
        public static string CacheTextImage = "TextImages";

        /// <summary>
        /// Cache/ColorfulTextImages彩色文本图片缓存，文件夹名ColorfulTextImages
        /// </summary>
        public static string CacheColorfulTextImage = "ColorfulTextImages";

        /// <summary>
        /// 获取文本图片缓存路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetTextImagesCachePath(string fileName, string subFolderPath = "")
        {
            // The folder names come from public static fields that are not const, so assigning to
            // CacheTextImage or CacheColorfulTextImage changes where later calls resolve. An empty
            // subFolderPath gives Cache\TextImages\fileName.
            return GetCachePath(fileName, string.IsNullOrEmpty(subFolderPath) ? CacheTextImage: Path.Combine(CacheTextImage, subFolderPath));
        }

        /// <summary>
        /// 获取彩色文本图片缓存路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetColorfulTextImagesCachePath(string fileName, string subFolderPath = "")
        {
            return GetCachePath(fileName, string.IsNullOrEmpty(subFolderPath) ? CacheColorfulTextImage: Path.Combine(CacheColorfulTextImage, subFolderPath));
        }


        /// <summary>
        /// 获取节目缓存路径
        /// </summary>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetProgramCacheFolder(string subFolderPath = "")
        {
            // Returns a folder only, so GetProgramCacheFolder("p1") gives Cache\ProgramTemp\p1,
            // created if missing.
            string completePath = Path.Combine(CacheFolder, "ProgramTemp");

            if (!string.IsNullOrEmpty(subFolderPath))
                completePath = Path.Combine(completePath, subFolderPath);

            if (!Directory.Exists(completePath))
                Directory.CreateDirectory(completePath);

            return completePath;
        }
        /// <summary>
        /// 获取彩色文本媒体缓存目录
        /// </summary>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetColorfulTextMediaCacheFolder(string subFolderPath = "")
        {
            // Cache\ColorfulTextMedia is distinct from the ColorfulTextImages folder that
            // GetColorfulTextImagesCachePath uses.
            string completePath = Path.Combine(CacheFolder, "ColorfulTextMedia");

            if (!string.IsNullOrEmpty(subFolderPath))
                completePath = Path.Combine(completePath, subFolderPath);

            if (!Directory.Exists(completePath))
                Directory.CreateDirectory(completePath);

            return completePath;
        }

        /// <summary>
        /// 获取缓存路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        /// <returns></returns>
        public static string GetCachePath(string fileName, string subFolderPath = "")
        {
            // An empty file name returns an empty string before any folder is created, and
            // wrappers such as GetTextImagesCachePath pass that empty string on to their callers.
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;

            string completePath = CacheFolder;
            if (!string.IsNullOrEmpty(subFolderPath))
                completePath = Path.Combine(completePath, subFolderPath);

            if (!Directory.Exists(completePath))
                Directory.CreateDirectory(completePath);

            return Path.Combine(completePath, fileName);
        }

        /// <summary>
        /// 要转化的视频文件的路径(视频格式文件缓存)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isTemp"></param>
        /// <returns></returns>
        public static string GetVideoConvertPath(string fileName, bool isTemp = false)
        {
            // isTemp chooses between the sibling cache folders VideoConvertFileTemp and
            // VideoConvertFile; the split and splice helpers below follow the same pattern.
            if (isTemp)
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoConvertFileTemp), fileName);
            }
            else
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoConvertFile), fileName);
            }
        }

        /// <summary>
        /// 要拆分的视频文件的路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isTemp"></param>
        /// <returns></returns>
        public static string GetVideoSplitPath(string fileName, bool isTemp)
        {
            // Unlike GetVideoConvertPath, isTemp has no default value here, so each caller must
            // choose the folder.
            if (isTemp)
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoSplitFileTemp), fileName);
            }
            else
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoSplitFile), fileName);
            }
        }


        /// <summary>
        /// 要拼接的视频文件的路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isTemp"></param>
        /// <returns></returns>
        public static string GetVideoSplicePath(string fileName, bool isTemp)
        {
            if (isTemp)
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoSpliceFileTemp), fileName);
            }
            else
            {
                return Path.Combine(CreateFolderIfNotExsit(CacheFolder, SubFolderVideoSpliceFile), fileName);
            }
        }


        /// <summary>
        /// 创建路径文件夹，如果不存在
        /// </summary>
        /// <param name="path">文件夹或者文件路径</param>
        /// <param name="isFolderPath">文件夹路径或者文件路径</param>
        private static string CreateFolderIfNotExist(string path, bool isFolderPath = true)
        {
            // Empty input returns an empty string without touching the disk.
            if (string.IsNullOrEmpty(path)) return "";
            var folderPath = path;
            // In file mode the directory part is used, so Config\DB\DBV2.sqlite becomes Config\DB.
            // For a root such as C:\ Path.GetDirectoryName returns null, and the next check turns
            // that into an empty result.
            if (!isFolderPath)
                folderPath = Path.GetDirectoryName(path)!;

            if (string.IsNullOrEmpty(folderPath)) return "";

            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // Returns the original argument, so callers in file mode get their file path back
            // rather than the folder.
            return path;
        }

        /// <summary>
        /// 今日时间
        /// </summary>
        /// <returns></returns>
        private static string GetTodayName()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        ///  获取素材ai文件的路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="subFolderPath">文件夹名</param>
        public static string GetAiMediaPath(string fileName, string subFolderPath = "")
        {
             // Resolves to Config\AiMedia\[subfolder]\fileName, creating the subfolder when one is
             // given.
             return  Path.Combine(CreateFolderIfNotExsit(AiMediaFolder, subFolderPath), fileName);
        }
    }
}
