/*
 * Migrates data from a legacy installation into the current stores. It reads a legacy JSON config
 * and a theme file, copies the legacy SQLite database into the database folder, and upgrades the
 * copy's schema inside a transaction. It then turns the copy's tables into device models,
 * playlists and schedules. DbUpgrade drives the whole run under a write lock: it loads flat
 * tables, converts rows into entities through OldDbDataConvertToNew, and links them through
 * parent/child GUID pairs from widgets up to playlists. Linking must finish before background
 * music, media import and writing, and playlists are rebuilt before schedules so that a schedule
 * can take its size from its playlist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Config;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.CommonConfig.Config;
using Brireria.Base.DB.DapperData;
using Brireria.Base.DB.UpgradeTask;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using System.Data;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace Brireria.Bll.OldVersionUpgrade
{
    /// <summary>
    /// Singleton reached through Instance. Most methods are static, but ReadOldConfig needs the
    /// instance field that holds the legacy config folder.
    /// </summary>
    public class DataMigrationService
    {
        /// <summary>
        /// Compared exactly against a page border fold's Orientation in CheckDiscountedProgram; any
        /// other value leaves the playlist size unchanged.
        /// </summary>
        private const string HORIZONTAL = "HORIZONTAL";
        private const string VERTICAL = "VERTICAL";

        /// <summary>
        /// Backing field for Instance, filled on first access.
        /// </summary>
        private static DataMigrationService _instance;

        /// <summary>
        /// DbUpgrade writes this text as both key and value into the shared preference file at its
        /// very start, before any check can end the run.
        /// </summary>
        public static readonly string DB_UPGRADE = "DbUpgrade";

        /// <summary>
        /// Legacy JSON config that ReadOldConfig requires; without it nothing is migrated.
        /// </summary>
        private const string OLD_DEFAULT_CONFIG_FILENAME = "ViPlexExpressConfig.json";
        /// <summary>
        /// Item keys looked up in the legacy config's Items list; the remember-password flag counts
        /// as set only when its value equals TRUE_STR exactly, case included.
        /// </summary>
        private const string PERSONAL_FOLDER = "PersonalFolder";
        private const string REMEBER_PASSWORD_ENABLED = "RemeberPasswordEnabled";
        private const string TRUE_STR = "True";
        private const string DATABASE_VERSION = "DatabaseVersion";

        /// <summary>
        /// The legacy database file name, reused unchanged as the name of the copy in the current
        /// database folder.
        /// </summary>
        private const string OLD_DB_FILENAME = "DB.SQLite";
        /// <summary>
        /// Legacy schema versions in upgrade order. The position of a version, not its text, is
        /// handed to UpgradeTaskFromOld, so entries must stay in this order and the last one must
        /// match OLD_DB_LAST_VERSION.
        /// </summary>
        internal static readonly IReadOnlyList<string> OrderedLegacyDatabaseVersions = new[]
        {
            "V1.0.0.T1",
            "V1.1.0.S3",
            "V1.1.0.S3.M2",
            "V1.2.0.S2",
            "V1.2.0.S3",
            "V1.2.0.S3.M1",
            "V1.2.0.S3.M2",
            "V1.2.0.S3.M3",
            "V1.2.0.S3.M4",
            "V1.2.0.S3.M5",
            "V1.2.0.S3.M6",
            "V1.2.0.S3.M7",
            "V1.2.0.S3.M8",
            "V1.2.0.S3.M9",
            "V1.2.0.S3.M10",
            "V1.2.0.S3.M11"
        };
        /// <summary>
        /// A database already at this version skips the schema upgrade and goes straight to reading
        /// tables.
        /// </summary>
        private const string OLD_DB_LAST_VERSION = "V1.2.0.S3.M11";

        /// <summary>
        /// Fallback size of 1366 by 768, used for a schedule that has neither width nor height and
        /// whose playlist gives none either.
        /// </summary>
        private const int DEFAULT_WIDTH = 1366;
        private const int DEFAULT_HEIGHT = 768;
        /// <summary>
        /// Schedules and schedule-playlist links whose start time is exactly this text are dropped
        /// before writing; the check is a plain string comparison.
        /// </summary>
        private const string DEFAULT_STARTTIME = "1640-02-01T00:00:00Z+08:00";

        /// <summary>
        /// Folder and file under the legacy config folder that hold the saved theme name.
        /// </summary>
        private const string DEFAULT_THEMESFOLDERNAME = "DfValueConfig";
        private const string DEFAULT_THEMESFILENAME = "Themes.txt";

        #region 旧数据库数据
        /// <summary>
        /// Legacy table names read through QueryTable. Playlist content is stored as separate
        /// entity tables joined by relation tables, and UpgradePlaylist rebuilds the tree from
        /// them.
        /// </summary>
        private const string TABLENAME_NOVA_PLAYLIST = "nova_playlist";
        private const string TABLENAME_NOVA_RELATION_PLAYLIST2SCENE = "nova_relation_playlist2scene";
        private const string TABLENAME_NOVA_SCENE = "nova_scene";
        private const string TABLENAME_NOVA_RELATION_SCENE2PAGE = "nova_relation_scene2page";
        private const string TABLENAME_NOVA_PAGE = "nova_page";
        private const string TABLENAME_NOVA_RELATION_PAGE2WIDGET = "nova_relation_page2widget";
        private const string TABLENAME_NOVA_WIDGET = "nova_widget";
        private const string TABLENAME_NOVA_WIDGETCONTAINER = "nova_widgetcontainer";
        private const string TABLENAME_NOVA_RELATION_WIDGETCONTAINER2WIDGET = "nova_relation_widgetContainer2widget";
        private const string TABLENAME_NOVA_SCREENPROTO = "nova_screenproto";

        /// <summary>
        /// Schedule rows and their links to playlists, read by DbUpgrade only after the playlists
        /// have been rebuilt.
        /// </summary>
        private const string TABLENAME_NOVA_SCHEDULE_CONSTRAINT = "nova_schedule_constraint";
        private const string TABLENAME_NOVA_RELATION_SCHEDULE2PLAYLIST = "nova_relation_schedule2playlist";
        #endregion

        /// <summary>
        /// Creates the single instance on first access, with no locking.
        /// </summary>
        public static DataMigrationService Instance => _instance ?? (_instance = new DataMigrationService());
        /// <summary>
        /// Legacy config folder under the machine-wide application data folder. It ends with a
        /// backslash, so file and folder names are appended directly.
        /// </summary>
        readonly string _oldDefaultConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                                   + "\\ViPlexExpress\\Config\\";

        /// <summary>
        /// Private, so the only instance comes from Instance.
        /// </summary>
        private DataMigrationService()
        {

        }
        /// <summary>
        /// Returns the position of a version in OrderedLegacyDatabaseVersions by exact,
        /// case-sensitive match, or -1 for null, blank or unknown text. For example, "V1.2.0.S2"
        /// gives 3 and "v1.2.0.s2" gives -1.
        /// </summary>
        internal static int IndexOfLegacyDatabaseVersion(string databaseVersion)
        {
            if (string.IsNullOrWhiteSpace(databaseVersion))
            {
                return -1;
            }

            for (var i = 0; i < OrderedLegacyDatabaseVersions.Count; i++)
            {
                if (OrderedLegacyDatabaseVersions[i] == databaseVersion)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs the whole migration. After logging, it returns silently when the legacy config
        /// can't be read, the legacy database is missing or can't be copied, or the copy can't be
        /// opened. checkIsNetworkPath filters converted widgets, setMetadata is called once per
        /// kept widget with the legacy database version, and importMedia receives each distinct
        /// original source with its new data source.
        /// </summary>
        public void DbUpgrade(Func<WidgetData, bool> checkIsNetworkPath,
            Action<WidgetData, string> setMetadata,
            Action<string, string> importMedia)
        {
            // The marker is written before any check, so it is set even when the migration ends
            // early.
            SharePreference.GetInstance("NovcSharePreference.json").SetValue(DB_UPGRADE, DB_UPGRADE);
            NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "Start");
            // These empty defaults are replaced only when ReadOldConfig succeeds; on failure the
            // method returns before using them.
            var personalFolder = string.Empty;
            var isRemeberPassword = false;
            var databaseVersion = string.Empty;

            // ReadOldConfig applies the legacy theme before its own checks, so the theme can
            // change even when the migration stops here.
            if (!ReadOldConfig(ref personalFolder, ref isRemeberPassword, ref databaseVersion))
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取旧版本配置文件失败");
                return;
            }

            NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1,
                $"personalFolder:{personalFolder};isRemeberPassword:{isRemeberPassword};databaseVersion:{databaseVersion}");

            // Migration works on a copy in the current database folder, and the legacy file is
            // only read for copying. The copy keeps the legacy file name and overwrites any
            // earlier copy.
            var oldDbPath = personalFolder + "\\" + OLD_DB_FILENAME;
            var newDbPath = CommonFolderHelper.DbFolder + "\\" + OLD_DB_FILENAME;

            // Short-circuit: the copy is tried only when the legacy file exists, and either
            // failure stops the run.
            if (!FileHelper.IsExistFile(oldDbPath) || !FileHelper.Copy(oldDbPath, newDbPath, true))
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本配置文件不存在或者拷贝失败;oldDbPath:" +
                                                     oldDbPath + ";newDbPath:" + newDbPath);
                return;
            }

            // Reading, upgrading and converting all run inside the write-locked callback. A return
            // inside it ends only the callback, while a false result from the lock call means the
            // database could not be opened.
            if (!SqlBaseFixture.GetInstance().TryExecuteWithWriteLock(newDbPath, oldDb =>
            {
                var connection = oldDb.Connection;
                // Without a connection neither the schema upgrade nor any query can run, so
                // nothing is migrated.
                if (connection == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库连接失败");
                    return;
                }

                // Tables are read only after the schema upgrade succeeds. A failed upgrade has
                // already been rolled back and ends the run before devices, playlists or schedules
                // are written.
                if (!OldDbUpgrade(connection, databaseVersion))
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本数据库升级失败;newDbPath:" + newDbPath + ";databaseVersion:" +
                                                         databaseVersion);
                    return;
                }

                // Devices don't depend on playlists or schedules, so a null table only skips them
                // and the migration goes on.
                var screenproToStoList = oldDb.QueryTable(TABLENAME_NOVA_SCREENPROTO);
                if (screenproToStoList != null)
                {
                    // Null rows and failed conversions are logged and left out, so an empty or
                    // partial device list is still written.
                    GetDeviceModels(screenproToStoList, isRemeberPassword, out var screenprotos);
                    WriteDeviceModel(screenprotos);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有设备或者设备失败;");
                }
                // Playlists are rebuilt and written before schedules are read, because
                // GetSchedule2PlayLists looks up playlist sizes in playlistDatas. If
                // UpgradePlaylist stops early, this list is empty or holds playlists with no
                // scenes.
                UpgradePlaylist(checkIsNetworkPath, oldDb, setMetadata, importMedia, databaseVersion, 
                    out var playlistDatas, personalFolder);

                // Unlike devices, a missing schedule table or link table ends the run, so neither
                // schedules nor links are written.
                var scheduleDataList = oldDb.QueryTable(TABLENAME_NOVA_SCHEDULE_CONSTRAINT);
                if (scheduleDataList == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有排期读取失败;");
                    return;
                }
                GetScheduleDatas(scheduleDataList, out var scheduleDatas);

                var schedule2PlayListDataList = oldDb.QueryTable(TABLENAME_NOVA_RELATION_SCHEDULE2PLAYLIST);
                if (schedule2PlayListDataList == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有排期和节目或读取失败;");
                    return;
                }

                // Placeholder-start schedules are removed before links are built, so
                // GetSchedule2PlayLists never pairs them with playlists.
                scheduleDatas.RemoveAll(item => item.OldStartTime == DEFAULT_STARTTIME);

                // The first pass converts link rows on their own. The second tries every remaining
                // schedule against every converted link, so 3 schedules and 4 links mean 12
                // conversion attempts.
                GetSchedule2PlayListsV2(schedule2PlayListDataList, out var schedule2PlayLists);
                GetSchedule2PlayLists(schedule2PlayLists, scheduleDatas, playlistDatas, out var schedule2PlayListDatas);

                // Schedules that share a Name collapse to the first one in list order. Links were
                // built before this step, so links made for the later duplicates are still
                // written.
                scheduleDatas = scheduleDatas.GroupBy(p => p.Name).Select(g => g.First()).ToList();
                // Links whose constraint start time is the placeholder are dropped just before
                // writing.
                schedule2PlayListDatas.RemoveAll(item=>item.ConstraintStartTime == DEFAULT_STARTTIME);

                // Schedules are stored before the links that point to them.
                WriteSchedule(scheduleDatas);
                WriteSchedule2PlaylistDatas(schedule2PlayListDatas);
            }))
            {
                // Reached only when the lock call itself reports failure; early returns inside the
                // callback are not logged here.
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本数据库打不开");
            }
        }

        /// <summary>
        /// Rebuilds playlists from the legacy tables in two phases. First every table is loaded and
        /// converted into flat lists; then the lists are linked bottom-up from widgets to playlists
        /// and written. A missing table stops the method before linking, so in that case this
        /// method writes nothing.
        /// </summary>
        private static void UpgradePlaylist(Func<WidgetData, bool> checkIsNetworkPath,
            IDatabase oldDb, Action<WidgetData, string> setMetadata, Action<string, string> importMedia,
            string databaseVersion, out List<PlayListData> playlistDatas, string personalFolder)
        {
            // Assigned first so that the caller gets an empty list, not an unassigned one, when
            // the playlist table is missing.
            playlistDatas = new List<PlayListData>();
            var playListDataList = oldDb.QueryTable(TABLENAME_NOVA_PLAYLIST);
            if (playListDataList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有节目或者读取失败;");
                return;
            }
            // Replaces the empty list. From here on, an early return leaves the caller with
            // converted playlists that have no scenes and are never written.
            GetPlaylistDatas(playListDataList, out playlistDatas);

            // Each relation row becomes a parent/child GUID pair. Rows whose GUIDs can't be parsed
            // are logged and skipped, while a null table stops the method.
            var playlist2sceneList = oldDb.QueryTable(TABLENAME_NOVA_RELATION_PLAYLIST2SCENE);
            if (playlist2sceneList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "节目和场景映射关系为空或者读取失败;");
                return;
            }
            GetPlaylist2sceneRelations(playlist2sceneList, out var playlist2sceneRelations);

            var sceneDataList = oldDb.QueryTable(TABLENAME_NOVA_SCENE);
            if (sceneDataList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有场景或者读取失败;");
                return;
            }
            GetSceneDatas(sceneDataList, out var sceneDatas);

            var scene2pageList = oldDb.QueryTable(TABLENAME_NOVA_RELATION_SCENE2PAGE);
            if (scene2pageList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "场景和页面映射关系为空或者读取失败;");
                return;
            }
            GetScene2pageRelations(scene2pageList, out var scene2pageRelations);

            var pageDataList = oldDb.QueryTable(TABLENAME_NOVA_PAGE);
            if (pageDataList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有页面或者读取失败;");
                return;
            }
            GetPageDatas(pageDataList, out var pageDatas);

            // This table links a page to a widget and to a widget container in the same row.
            var page2widgetList = oldDb.QueryTable(TABLENAME_NOVA_RELATION_PAGE2WIDGET);
            if (page2widgetList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "页面和窗口、窗口容器映射关系为空或者读取失败;");
                return;
            }
            GetPage2widgetRelations(page2widgetList, out var page2widgetRelations);

            var widgetDataList = oldDb.QueryTable(TABLENAME_NOVA_WIDGET);
            if (widgetDataList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有窗口或者读取失败;");
                return;
            }
            // The legacy version is handed to the widget converter. Widgets rejected by
            // checkIsNetworkPath are dropped here and never reach any page or container.
            GetWidgetDatas(checkIsNetworkPath, widgetDataList, databaseVersion, out var widgetDatas);

            var widgetContainerDataList = oldDb.QueryTable(TABLENAME_NOVA_WIDGETCONTAINER);
            if (widgetContainerDataList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "没有窗口容器或者读取失败;");
                return;
            }
            GetWidgetContainerDatas(widgetContainerDataList, out var widgetContainerDatas);

            var widgetContainer2widgetList = oldDb.QueryTable(TABLENAME_NOVA_RELATION_WIDGETCONTAINER2WIDGET);
            if (widgetContainer2widgetList == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "窗口容器和窗口映射关系为空或者读取失败;");
                return;
            }
            GetWidgetContainer2widgetRelations(widgetContainer2widgetList, out var widgetContainer2widgetRelations);

            //以下部分特效时间因为用的都是引用类型，都需要填充，因此需要放在最后面
            SetWidgetDatas(widgetDatas, setMetadata, databaseVersion);
            // Linking order matters. Containers get their widgets before pages take the
            // containers, and pages are assigned to scenes before scenes are matched to playlists.
            // GetSceneByUuid keeps only scenes whose Page was set, so AddPage must run before
            // AddSceneItems.
            AddWidgetsForWidgetContainer(widgetContainerDatas, widgetContainer2widgetRelations, widgetDatas);
            AddWidgetContainersForPage(pageDatas, page2widgetRelations, widgetContainerDatas);
            // Widgets placed directly on a page are each wrapped in a new one-widget container.
            // These are added after the containers found through the same relation rows.
            AddWidgetsForPage(pageDatas, page2widgetRelations, widgetDatas);
            AddPage(sceneDatas, scene2pageRelations, pageDatas);
            AddSceneItems(playlistDatas, playlist2sceneRelations, sceneDatas);

            // Background music is merged after linking because it reads the containers of each
            // scene's page. Every scene that reaches this point has a page, because GetSceneByUuid
            // filters out the others.
            UpdateBackMusic(playlistDatas);

            // Media is imported after linking and before normalising and writing, once per
            // original source.
            ImportMedias(playlistDatas, importMedia);

            foreach (var playListData in playlistDatas)
            {
                // Runs on each fully linked playlist, just before it is processed and stored.
                playListData.NormalizeWidgetRepeatCount();
            }
            // Writing also re-sorts scenes, computes durations and sizes, and copies thumbnails
            // from the legacy personal folder.
            WriteProgram(playlistDatas, personalFolder);
        }

        /// <summary>
        /// Merges widget-container audio into each scene's page border; each scene is handled on
        /// its own.
        /// </summary>
        private static void UpdateBackMusic(List<PlayListData> playlistDatas)
        {
            foreach (var playList in playlistDatas)
            {
                foreach (var scene in playList.SceneItems)
                {
                    UpdatePageMusic(scene);
                }
            }
        }

        private static void UpdatePageMusic(SceneData scene)
        {
            // Audio lists are collected in container order, so the first containers win when the
            // total is capped.
            var musicDetails = scene.Page.WidgetContainers.Select(r => r.Border.AudioListData).ToList();
            AudioListData audioListData = new AudioListData();

            // Whole lists are added, and the total is capped at five only once it passes five.
            // When every item is added, lists of 3, 2 and 2 reach 5 after the second list, then 7
            // after the third, which is cut to the first 5.
            foreach (var audios in musicDetails)
            {
                audioListData.audioList.TryAddAll(audios.audioList);
                if (audioListData.audioList.Count > 5)
                {
                    audioListData.audioList = new ObservableCollection<AudioDetail>(audioListData.audioList.Take(5));
                    break;
                }
            }

            // Each kept duration is multiplied by 1000 before SetDurationTime, so 15 becomes
            // 15000.
            foreach (var m in audioListData.audioList)
            {
                m.duration = m.duration * 1000;
            }
            audioListData.SetDurationTime();

            // The page border gets the new merged list; the containers' own lists are not cleared.
            scene.Page.Border.AudioListData = audioListData;
        }

        /// <summary>
        /// Reads the legacy theme and migration settings. The theme is applied even when the rest
        /// of the config is missing, and the ref arguments change only when the method returns
        /// true.
        /// </summary>
        private bool ReadOldConfig(ref string personalFolder, ref bool isRemeberPassword, ref string databaseVersion)
        {
            var folder = _oldDefaultConfigFilePath + DEFAULT_THEMESFOLDERNAME;
            if (Directory.Exists(folder))
            {
                var path = Path.Combine(folder, DEFAULT_THEMESFILENAME);
                if (File.Exists(path))
                {

                    var curThemeText = File.ReadAllText(path);

                    if (curThemeText != null)
                    {
                        // Only the exact text "LightColor" selects the light theme. Any other
                        // content, including an empty file or a trailing newline, selects dark.
                        var theme = curThemeText == "LightColor" ? AppThemeType.Light : AppThemeType.Dark;
                        // The theme is stored both in the shared preference and in the app config.
                        CommonConfigSp.GetInstance().UpdateCurAppTheme(theme);

                        CommonAppConfig.UpdateCurrentThemeType(theme);

                    }
                }
            }

            // The config is required; without it the whole migration is skipped.
            var path2 = _oldDefaultConfigFilePath + OLD_DEFAULT_CONFIG_FILENAME;
            if (!FileHelper.IsExistFile(path2))
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本配置文件不存在");
                return false;
            }

            var config =
                iJsonConvert.DeserializeObject<OldConfigFile>(File.ReadAllText(path2));
            // A file that can't be parsed, or one without an Items list, counts as failure.
            if (config == null || config.Items == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本配置文件解析失败");
                return false;
            }

            // Each key takes the value of its first matching item. The remember-password flag
            // needs exactly "True", so "true" or a missing item gives false.
            var personalFolderTemp = config.Items?.FirstOrDefault(item => item.ItemNameKey == PERSONAL_FOLDER)
                ?.ItemValue;
            var remeberPasswordEnabledTemp = config.Items?.FirstOrDefault(item => item.ItemNameKey == REMEBER_PASSWORD_ENABLED)
                ?.ItemValue == TRUE_STR;
            var databaseVersionTemp = config.Items?.FirstOrDefault(item => item?.ItemNameKey == DATABASE_VERSION)
                ?.ItemValue;
            // The personal folder and database version are required; the password flag is not.
            if (string.IsNullOrEmpty(personalFolderTemp) || string.IsNullOrEmpty(databaseVersionTemp))
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "旧版本配置文件字段解析失败");
                return false;
            }

            personalFolder = personalFolderTemp;
            isRemeberPassword = remeberPasswordEnabledTemp;
            databaseVersion = databaseVersionTemp;
            return true;
        }

        /// <summary>
        /// Upgrades the copied database schema in one transaction and reports whether it succeeded.
        /// A database already at the last legacy version returns true without doing any work.
        /// </summary>
        private bool OldDbUpgrade(IDbConnection connection, string dbVersion)
        {
            if (dbVersion == OLD_DB_LAST_VERSION)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "已经是最新版本");
                return true;
            }

            // Unknown versions start from the first step, index 0. So "V1.2.0.S3" gives 4, while
            // unlisted text is treated like "V1.0.0.T1".
            var item = IndexOfLegacyDatabaseVersion(dbVersion);
            if (item == -1)
            {
                item = 0;
            }

            // Declared outside the try so the catch can roll back after BeginTransaction has
            // succeeded. If BeginTransaction itself throws, transaction stays null and no rollback
            // is tried.
            IDbTransaction transaction = null;
            try
            {
                transaction = connection.BeginTransaction();
                new UpgradeTaskFromOld(item).Upgrade(connection);
                transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "数据库Upgrade失败", e);
                // A failing rollback is logged separately, and the method still returns false.
                try
                {
                    transaction?.Rollback();
                }
                catch (Exception e2)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "数据库回滚失败", e2);
                }
            }

            return false;
        }

        /// <summary>
        /// Converts schedule rows one at a time. Null rows and failed conversions are logged and
        /// skipped, so the list can be shorter than the table.
        /// </summary>
        private static void GetScheduleDatas(IEnumerable<dynamic> scheduleDataList, out List<ScheduleData> scheduleDatas)
        {
            scheduleDatas = new List<ScheduleData>();
            foreach (var item in scheduleDataList)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库排期为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToSchedule(item, out ScheduleData scheduleData1))
                {
                    scheduleDatas.Add(scheduleData1);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库排期转换为实体排期关系失败;");
                }
            }
        }

        /// <summary>
        /// Turns link rows into Schedule2Playlist objects that have no schedule yet;
        /// GetSchedule2PlayLists pairs them with schedules later.
        /// </summary>
        private static void GetSchedule2PlayListsV2(IEnumerable<dynamic> schedule2PlayListDatas, out List<Schedule2Playlist> schedule2PlayLists)
        {
            schedule2PlayLists = new List<Schedule2Playlist>();
            foreach (var item in schedule2PlayListDatas)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库节目和排期映射关系为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToSchedule2PlayListV2(item, out Schedule2Playlist schedule2PlayList))
                {
                    schedule2PlayLists.Add(schedule2PlayList);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库节目和排期映射关系转换为实体节目和排期映射关系失败;");
                }
            }
        }

        /// <summary>
        /// Builds the final links by trying every link against every schedule. dicHandlePlayLists
        /// is passed by ref to every call, so whatever the converter records in it carries over
        /// between schedules and between links.
        /// </summary>
        private static void GetSchedule2PlayLists(List<Schedule2Playlist> schedule2PlayListDatas,
            List<ScheduleData> scheduleDatas, List<PlayListData> playListDatas, out List<Schedule2Playlist> schedule2PlayLists)
        {
            schedule2PlayLists = new List<Schedule2Playlist>();
            var dicHandlePlayLists = new Dictionary<string, string>();

            foreach (var scheduleData in scheduleDatas)
            {
                foreach (var schedule2Playlist in schedule2PlayListDatas)
                {
                    if (OldDbDataConvertToNew.ConvertToSchedule2PlayList(schedule2Playlist, scheduleData,
                            out var schedule2PlayList, ref dicHandlePlayLists))
                    {

                        // A successful link also fills the schedule's size from the linked
                        // playlist when the schedule has none. The first successful link for a
                        // schedule decides, since later calls see a non-zero size.
                        SetScheduleHW(scheduleData, playListDatas, schedule2PlayList.PlaylistUuid);
                        schedule2PlayLists.Add(schedule2PlayList);
                    }
                    else
                    {
                        NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库节目和排期映射关系转换为实体节目和排期映射关系失败;");
                    }
                }
            }
        }

        /// <summary>
        /// Fills a schedule's size only when width and height are both zero. The size comes from
        /// the playlist with the given UUID, or is 1366 by 768 when that playlist is missing or
        /// also has both at zero. A schedule of 0 by 720 keeps its values.
        /// </summary>
        private static void SetScheduleHW(ScheduleData scheduleData, List<PlayListData> playListDatas,string playlistUuid)
        {
            if ((scheduleData.Height == 0 && scheduleData.Width == 0))
            {

                var playList = playListDatas.FirstOrDefault(item => item.Uuid == playlistUuid);
                if (playList == null || (playList.Height == 0 && playList.Width == 0))
                {
                    scheduleData.Width = DEFAULT_WIDTH;
                    scheduleData.Height = DEFAULT_HEIGHT;
                }
                else
                {
                    scheduleData.Width = playList.Width;
                    scheduleData.Height = playList.Height;
                }
            }
        }

        /// <summary>
        /// Device rows are converted with the remember-password flag passed through to the
        /// converter.
        /// </summary>
        private static void GetDeviceModels(IEnumerable<dynamic> deviceDatas, bool isRemeberPassword, out List<DeviceModel> deviceModels)
        {
            deviceModels = new List<DeviceModel>();
            foreach (var item in deviceDatas)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库设备为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToDeviceModel(item, isRemeberPassword, out DeviceModel deviceModel))
                {
                    deviceModels.Add(deviceModel);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库设备转换为实体设备失败;");
                }
            }
        }

        /// <summary>
        /// Same convert-or-log pattern as the other row readers: null rows and failed conversions
        /// are skipped.
        /// </summary>
        private static void GetPlaylistDatas(IEnumerable<dynamic> playlists, out List<PlayListData> playListDatas)
        {
            playListDatas = new List<PlayListData>();
            foreach (var item in playlists)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库节目为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToPlaylist(item, out PlayListData playListData))
                {
                    playListDatas.Add(playListData);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库节目转换为实体节目失败;");
                }
            }
        }

        /// <summary>
        /// Guid.Parse throws on any text that isn't a GUID, and the catch turns that into a logged,
        /// skipped row.
        /// </summary>
        private static void GetPlaylist2sceneRelations(IEnumerable<dynamic> playlist2scenes, out List<OldRelation> playlist2sceneRelations)
        {
            playlist2sceneRelations = new List<OldRelation>();
            foreach (var item in playlist2scenes)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库节目和场景映射关系为空;");
                    continue;
                }

                try
                {
                    var playlist2sceneRelation = new OldRelation
                    {
                        Parent = Guid.Parse(item.playlistuuid.ToString()),
                        Children = Guid.Parse(item.sceneuuid.ToString()),
                    };

                    playlist2sceneRelations.Add(playlist2sceneRelation);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "节目和场景映射关系转换为实体失败", e);
                }
            }
        }

        /// <summary>
        /// Scenes are converted without pages; AddPage fills Page later.
        /// </summary>
        private static void GetSceneDatas(IEnumerable<dynamic> scenes, out List<SceneData> sceneDatas)
        {
            sceneDatas = new List<SceneData>();
            foreach (var item in scenes)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库场景为空;");
                    continue;
                }
                if (OldDbDataConvertToNew.ConvertToScene(item, out SceneData sceneData))
                {
                    sceneDatas.Add(sceneData);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库场景转换为实体场景失败;");
                }
            }
        }

        /// <summary>
        /// Scene-to-page pairs. A scene with several pages later keeps only the first match in
        /// pageDatas order.
        /// </summary>
        private static void GetScene2pageRelations(IEnumerable<dynamic> scene2pages, out List<OldRelation> scene2pageRelations)
        {
            scene2pageRelations = new List<OldRelation>();
            foreach (var item in scene2pages)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库场景和页面映射关系为空;");
                    continue;
                }

                try
                {
                    var scene2pageRelation = new OldRelation
                    {
                        Parent = Guid.Parse(item.sceneuuid.ToString()),
                        Children = Guid.Parse(item.pageuuid.ToString()),
                    };

                    scene2pageRelations.Add(scene2pageRelation);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "场景和页面映射关系转换为实体失败", e);
                }
            }
        }

        /// <summary>
        /// Pages are converted without widget containers; those are attached later from the
        /// relation lists.
        /// </summary>
        private static void GetPageDatas(IEnumerable<dynamic> pages, out List<PageData> pageDatas)
        {
            pageDatas = new List<PageData>();
            foreach (var item in pages)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库页面为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToPage(item, out PageData pageData))
                {
                    pageDatas.Add(pageData);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库页面转换为实体页面失败;");
                }
            }
        }

        /// <summary>
        /// A row is kept only when all three GUIDs parse, so a bad container GUID also drops the
        /// page-widget pair.
        /// </summary>
        private static void GetPage2widgetRelations(IEnumerable<dynamic> page2widgets, out List<OldRelation> page2widgetRelations)
        {
            page2widgetRelations = new List<OldRelation>();
            foreach (var item in page2widgets)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库页面和窗口、窗口容器映射关系为空;");
                    continue;
                }

                try
                {
                    var page2widgetRelation = new OldRelation
                    {
                        Parent = Guid.Parse(item.pageuuid.ToString()),
                        Children = Guid.Parse(item.widgetuuid.ToString()),
                        ChildrenV2 = Guid.Parse(item.widgetContaineruuid.ToString()),
                    };

                    page2widgetRelations.Add(page2widgetRelation);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "页面和窗口、窗口容器映射关系转换为实体失败", e);
                }
            }
        }

        /// <summary>
        /// One log message covers both a failed conversion and a widget rejected by
        /// checkIsNetworkPath.
        /// </summary>
        private static void GetWidgetDatas(Func<WidgetData, bool> checkIsNetworkPath, IEnumerable<dynamic> widgets, string databaseVersion, out List<WidgetData> widgetDatas)
        {
            widgetDatas = new List<WidgetData>();
            foreach (var item in widgets)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库窗口为空;");
                    continue;
                }

                // Short-circuit: checkIsNetworkPath runs only on a widget that converted
                // successfully.
                if ((OldDbDataConvertToNew.ConvertToWidget(item, databaseVersion, out WidgetData widgetData)) && checkIsNetworkPath(widgetData))
                {
                    widgetDatas.Add(widgetData);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库窗口转换为实体窗口失败;");
                }
            }
        }

        /// <summary>
        /// Containers start with no widgets; AddWidgetsForWidgetContainer fills them.
        /// </summary>
        private static void GetWidgetContainerDatas(IEnumerable<dynamic> widgetContainers, out List<WidgetContainerData> widgetContainerDatas)
        {
            widgetContainerDatas = new List<WidgetContainerData>();
            foreach (var item in widgetContainers)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库窗口容器为空;");
                    continue;
                }

                if (OldDbDataConvertToNew.ConvertToWidgetContainer(item, out WidgetContainerData widgetContainerData))
                {
                    widgetContainerDatas.Add(widgetContainerData);
                }
                else
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "数据库窗口容器转换为实体窗口容器失败;");
                }
            }
        }

        /// <summary>
        /// Container-to-widget pairs, used only by AddWidgetsForWidgetContainer.
        /// </summary>
        private static void GetWidgetContainer2widgetRelations(IEnumerable<dynamic> widgetContainer2widgets, out List<OldRelation> widgetContainer2widgetRelations)
        {
            widgetContainer2widgetRelations = new List<OldRelation>();
            foreach (var item in widgetContainer2widgets)
            {
                if (item == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, "读取的数据库窗口容器和窗口映射关系为空;");
                    continue;
                }

                try
                {
                    var widgetContainer2widgetRelation = new OldRelation
                    {
                        Parent = Guid.Parse(item.widgetContaineruuid.ToString()),
                        Children = Guid.Parse(item.widgetuuid.ToString()),
                    };

                    widgetContainer2widgetRelations.Add(widgetContainer2widgetRelation);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.VPlayerV1, "窗口容器和窗口映射关系转换为实体失败", e);
                }
            }
        }

        /// <summary>
        /// Each container receives the widgets whose relation parent is its UUID; GetWidgetsByUuid
        /// also renumbers their ZOrder.
        /// </summary>
        private static void AddWidgetsForWidgetContainer(List<WidgetContainerData> widgetContainerDatas, List<OldRelation> widgetContainer2widgetRelations, List<WidgetData> widgetDatas)
        {
            foreach (var wc in widgetContainerDatas)
            {
                wc.Contents.Widgets.TryAddAll(GetWidgetsByUuid(wc.Uuid, widgetContainer2widgetRelations, widgetDatas));
            }
        }

        /// <summary>
        /// 添加窗口容器
        /// </summary>
        /// <param name="pageDatas"></param>
        /// <param name="page2widgetRelations"></param>
        /// <param name="WidgetContainerDatas"></param>
        private static void AddWidgetContainersForPage(List<PageData> pageDatas, List<OldRelation> page2widgetRelations, List<WidgetContainerData> WidgetContainerDatas)
        {
            // Containers are matched through the ChildrenV2 side of the page relation rows.
            foreach (var page in pageDatas)
            {
                page.WidgetContainers.TryAddAll(GetWidgetContainersByUuid(page.Uuid, page2widgetRelations, WidgetContainerDatas));
            }
        }

        /// <summary>
        /// Widgets placed directly on a page are matched through the Children side of the same
        /// relation rows, and each is wrapped in its own container.
        /// </summary>
        private static void AddWidgetsForPage(List<PageData> pageDatas, List<OldRelation> page2widgetRelations, List<WidgetData> widgetDatas)
        {
            foreach (var page in pageDatas)
            {
                page.WidgetContainers.TryAddAll(GetWidgetContainerDatasByWidgets(GetWidgetsByUuid(page.Uuid, page2widgetRelations, widgetDatas)));
            }
        }


        /// <summary>
        /// Gives each scene one page. A scene with no matching page keeps a null Page and is later
        /// dropped by GetSceneByUuid.
        /// </summary>
        private static void AddPage(List<SceneData> sceneDatas, List<OldRelation> scene2pageRelations, List<PageData> pageDatas)
        {
            foreach (var scene in sceneDatas)
            {
                var page = GetPageByUuid(scene.Uuid, scene2pageRelations, pageDatas);
                if (page == null)
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.VPlayerV1, $"获取页面数据失败，uuid:{scene.Uuid}");
                    continue;
                }
                scene.Page = page;
            }
        }

        /// <summary>
        /// Playlist UUIDs are strings that are parsed to GUIDs here. Guid.Parse throws for a UUID
        /// that isn't a GUID, and nothing in this method catches it.
        /// </summary>
        private static void AddSceneItems(List<PlayListData> playListDatas, List<OldRelation> playlist2sceneRelations, List<SceneData> sceneDatas)
        {
            foreach (var playList in playListDatas)
            {
                playList.SceneItems.TryAddAll(GetSceneByUuid(Guid.Parse(playList.Uuid), playlist2sceneRelations, sceneDatas));
            }
        }

        /// <summary>
        /// Returns a playlist's scenes in sceneDatas order, not relation order, and only those that
        /// received a page.
        /// </summary>
        private static List<SceneData> GetSceneByUuid(Guid guid, List<OldRelation> playlist2sceneRelations, List<SceneData> sceneDatas)
        {
            var sceneUuids = playlist2sceneRelations.Where(x => x.Parent == guid).Select(x => x.Children).ToList();
            return sceneDatas.Where(x => x.Page != null && sceneUuids.Contains(x.Uuid)).ToList();
        }

        /// <summary>
        /// When several pages are linked, the first in pageDatas order wins; returns null when none
        /// match.
        /// </summary>
        private static PageData GetPageByUuid(Guid guid, List<OldRelation> scene2pageRelations, List<PageData> pageDatas)
        {
            var pageUuids = scene2pageRelations.Where(x => x.Parent == guid).Select(x => x.Children).ToList();
            return pageDatas.FirstOrDefault(x => pageUuids.Contains(x.Uuid));
        }

        /// <summary>
        /// Finds a parent's child widgets and numbers their ZOrder from 1 in widgetDatas order, so
        /// three matches get 1, 2 and 3. The WidgetData objects themselves are changed, so a widget
        /// reached again by a later call keeps the later number.
        /// </summary>
        private static List<WidgetData> GetWidgetsByUuid(Guid guid, List<OldRelation> relations, List<WidgetData> widgetDatas)
        {
            var widgetUuids = relations.Where(x => x.Parent == guid).Select(x => x.Children).ToList();
            var childWidgets = widgetDatas.Where(x => widgetUuids.Contains(x.Uuid)).ToList();
            foreach (var widgetData in childWidgets)
            {
                widgetData.ZOrder = childWidgets.IndexOf(widgetData) + 1;
            }
            // Queried again instead of returning childWidgets; the result holds the same widgets
            // in the same order.
            return widgetDatas.Where(x => widgetUuids.Contains(x.Uuid)).ToList();
        }

        /// <summary>
        /// Uses ChildrenV2, the container column of the page relation rows.
        /// </summary>
        private static List<WidgetContainerData> GetWidgetContainersByUuid(Guid guid, List<OldRelation> page2widgetRelations, List<WidgetContainerData> widgetContainerDatas)
        {
            var widgetUuids = page2widgetRelations.Where(x => x.Parent == guid).Select(x => x.ChildrenV2).ToList();
            return widgetContainerDatas.Where(x => widgetUuids.Contains(x.Uuid)).ToList();
        }

        /// <summary>
        /// Wraps each widget in a new container that copies its ZOrder, layout, appearance, Uuid
        /// and Id, with the widget as its only content.
        /// </summary>
        private static List<WidgetContainerData> GetWidgetContainerDatasByWidgets(List<WidgetData> widgetDatas)
        {
            var widgetContainerDatas = new List<WidgetContainerData>();
            foreach (var widgetData in widgetDatas)
            {
                var widgetContainerData = new WidgetContainerData()
                {
                    ZOrder = widgetData.ZOrder,
                    Uuid = widgetData.Uuid,
                    Fold = widgetData.Fold,
                    Enable = widgetData.Enable,
                    AudioGroup = widgetData.AudioGroup,
                    Layout = widgetData.Layout,
                    BackgroundColor = widgetData.BackgroundColor,
                    BackgroundDrawable = widgetData.BackgroundDrawable,
                    Border = widgetData.Border,
                    Id = widgetData.Id,
                };

                widgetContainerData.Contents.Widgets.Add(widgetData);
                widgetContainerDatas.Add(widgetContainerData);
            }

            return widgetContainerDatas;
        }

        /// <summary>
        /// Prepares one playlist for storage. Scenes are sorted by page ViewOrder and re-added,
        /// each scene gets its total duration, fold checks may resize the playlist, and thumbnails
        /// are copied. Every scene must have a page.
        /// </summary>
        public static void ProcessProgram(PlayListData playListData, string personalFolder)
        {
            // Materialised with ToList before Clear, so the sorted scenes survive when the
            // collection is emptied.
            var oldPageItem = playListData.SceneItems.OrderBy(p => p.Page.ViewOrder).ToList();
            playListData.SceneItems.Clear();
            foreach (var scene in oldPageItem)
            {
                scene.Duration = Utils.GetTotalDurationBySceneItem(scene);
                playListData.SceneItems.Add(scene);

                // Runs per scene in order, so the last scene with a fold or a matching container
                // decides the playlist size. Within a scene, the media check runs after the
                // program check and overrides it.
                CheckDiscountedProgram(scene.Page, playListData);
                CheckDiscountedMedia(scene.Page.WidgetContainers.ToList(), playListData);
            }

            CopyThumbnail(personalFolder, playListData.Name, playListData.Uuid);
        }

        /// <summary>
        /// For a fold on the page border, divides one dimension by Count and multiplies the other.
        /// HORIZONTAL with RealHeight 1080, RealWidth 640 and Count 3 gives Height 360 and Width
        /// 1920; VERTICAL gives Height 3240 and Width about 213.3.
        /// </summary>
        private static void CheckDiscountedProgram(PageData page, PlayListData playListData)
        {
            // A null page or a border without a fold leaves the size as it is.
            if (page?.Border.Fold != null)
            {
                if (page.Border.Fold.Orientation == HORIZONTAL)
                {
                    playListData.Height = (double)page.Border.Fold.RealHeight / page.Border.Fold.Count;
                    playListData.Width = page.Border.Fold.RealWidth * page.Border.Fold.Count;
                }
                if (page.Border.Fold.Orientation == VERTICAL)
                {
                    playListData.Height = page.Border.Fold.RealHeight * page.Border.Fold.Count;
                    playListData.Width = (double)page.Border.Fold.RealWidth / page.Border.Fold.Count;
                }
            }
        }

        /// <summary>
        /// Copies the legacy thumbnail folder named after the program into a folder named after its
        /// UUID under the config folder.
        /// </summary>
        private static void CopyThumbnail(string personalFolder, string programName, string programUuid)
        {
            FileHelper.CopyFolder(Path.Combine(personalFolder, "ScenePageThumbnailPic", programName),
                Path.Combine(CommonFolderHelper.ConfigFolder, "Thumbnail", programUuid));
        }

        /// <summary>
        /// Only the first container whose name contains the fixed marker text is used. Its fold's
        /// real size becomes the playlist size and also the container's layout width and height,
        /// written as strings.
        /// </summary>
        private static void CheckDiscountedMedia(List<WidgetContainerData> widgetContainers, PlayListData playListData)
        {
            // 重新计算打折媒体的窗口的宽高
            var watchMediaWidgetContainer = widgetContainers.FirstOrDefault(x => x.Name != null && x.Name.Contains("打折媒体"));
            if (watchMediaWidgetContainer?.Border.Fold != null)
            {
                playListData.Height = watchMediaWidgetContainer.Border.Fold.RealHeight;
                playListData.Width = watchMediaWidgetContainer.Border.Fold.RealWidth;
                watchMediaWidgetContainer.Layout.height = watchMediaWidgetContainer.Border.Fold.RealHeight.ToString();
                watchMediaWidgetContainer.Layout.width = watchMediaWidgetContainer.Border.Fold.RealWidth.ToString();
            }
        }

        /// <summary>
        /// Processing must come before AddPlayList, so the stored playlist already has sorted
        /// scenes, durations and sizes.
        /// </summary>
        public static void WriteProgram(List<PlayListData> playlistDatas, string personalFolder)
        {
            foreach (var playListData in playlistDatas)
            {
                ProcessProgram(playListData, personalFolder);
                NormalSingleton<PlayListManager>.Instance.AddPlayList(playListData);
            }
        }

        /// <summary>
        /// Gathers widgets placed on pages and inside containers, keeps the first widget for each
        /// original source, and imports each source once. For example, two widgets from the same
        /// original file cause a single call.
        /// </summary>
        public static void ImportMedias(List<PlayListData> playlistDatas, Action<string, string> importMedia)
        {
            var widgetDatas = new List<WidgetData>();
            foreach (var playListData in playlistDatas)
            {
                foreach (var sceneData in playListData.SceneItems)
                {
                    widgetDatas.AddRange(sceneData.Page.Widgets);
                    foreach (var widgetContainerData in sceneData.Page.WidgetContainers)
                    {
                        widgetDatas.AddRange(widgetContainerData.Contents.Widgets);
                    }
                }
            }

            foreach (var widget in widgetDatas.GroupBy(p => p.OriginalDataSource).Select(g => g.First()).ToList())
            {
                importMedia(widget.OriginalDataSource, widget.DataSource);
            }
        }

        /// <summary>
        /// Calls the supplied delegate once for each widget, passing the legacy database version.
        /// </summary>
        public static void SetWidgetDatas(List<WidgetData> widgetDatas, Action<WidgetData, string> setWidgetData, string databaseVersion)
        {
            foreach (var widgetData in widgetDatas)
            {
                setWidgetData(widgetData, databaseVersion);
            }
        }

        /// <summary>
        /// Adds or updates each device through DeviceManager.
        /// </summary>
        public static void WriteDeviceModel(List<DeviceModel> deviceModels)
        {

            foreach (var deviceModel in deviceModels)
            {
                DeviceManager.Instance.AddOrUpdateDeviceModel(deviceModel);
            }
        }

        /// <summary>
        /// Stores each link in list order; DbUpgrade writes the schedules before calling this.
        /// </summary>
        public static void WriteSchedule2PlaylistDatas(List<Schedule2Playlist> schedule2PlaylistDatas)
        {
            foreach (var schedule2Playlist in schedule2PlaylistDatas)
            {
                NormalSingleton<Schedule2PlaylistManager>.Instance.AddData(schedule2Playlist);
            }
        }

        /// <summary>
        /// Gives any schedule that still has no size the default size, just before storing it.
        /// </summary>
        public static void WriteSchedule(List<ScheduleData> scheduleDatas)
        {
            foreach (var scheduleData in scheduleDatas)
            {
                SetScheduleHW(scheduleData);

                NormalSingleton<ScheduleListManager>.Instance.AddScheduleData(scheduleData);
            }
        }

        /// <summary>
        /// Overload without a playlist: applies 1366 by 768 only when width and height are both
        /// zero.
        /// </summary>
        private static void SetScheduleHW(ScheduleData scheduleData)
        {
            if ((scheduleData.Height == 0 && scheduleData.Width == 0))
            {
                scheduleData.Width = DEFAULT_WIDTH;
                scheduleData.Height = DEFAULT_HEIGHT;
            }
        }
    }
}
