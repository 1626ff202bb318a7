/*
 * Turns rows read from the old SQLite tables, each given as a column-name-to-value dictionary,
 * into the current widget, container, page, scene, playlist, schedule, schedule-playlist relation
 * and device objects. Each public converter first checks the row's identifying column and returns
 * false with a null result when it is unusable; otherwise it builds the object field by field
 * through the private readers at the bottom. The readers share one lookup, GetValue, and coerce
 * whatever the provider returned (long, int, double, bool, byte array or text) into the wanted
 * type, falling back to a per-field default when the column is absent, DBNull or unparseable. The
 * relation converters work in two steps: ConvertToSchedule2PlayListV2 reads a relation row, and
 * ConvertToSchedule2PlayList then attaches it to a converted schedule, using a caller-held
 * dictionary to drop repeats.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using brireria.Core.Device.Model.Device;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brireria.Bll.OldVersionUpgrade
{
    /// <summary>
    /// Converts rows of the old database (DB.SQLite, tables nova_*) into the current data model.
    /// A row is read by column name, case-insensitively: plain values as they are, and the columns
    /// that hold a whole object (layout, border, animations, constraints, metadata) as JSON text.
    /// A row without a usable uuid is not converted.
    /// </summary>
    public static partial class OldDbDataConvertToNew
    {
        public static bool ConvertToWidget(object oldDbData, out WidgetData widgetData)
        {
            // The dynamic cast defers overload choice to run time, so a row whose runtime type
            // implements IDictionary<string, object> binds to the three-argument overload with no
            // database version; an argument of any other type fails binding and throws instead of
            // returning false.
            return ConvertToWidget((dynamic)oldDbData, null, out widgetData);
        }

        /// <summary>
        /// nova_widget: uuid, name, type, zorder, enable, duration, repeatcount, datasource,
        /// iconsource, displayratio, backgroundcolor, backgrounddrawable, backgroundmusic,
        /// audiogroup, layout, border, inanimation, outanimation, constraints, metadata.
        /// </summary>
        public static bool ConvertToWidget(IDictionary<string, object> row, string databaseVersion, out WidgetData widgetData)
        {
            // Setting the out value before the uuid check means every false return leaves the
            // caller holding null.
            widgetData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // Type and OriginalType, and DataSource and OriginalDataSource, start from the same
            // column, so later edits to one of each pair keep the value that was read.
            widgetData = new WidgetData
            {
                Uuid = uuid,
                Name = GetString(row, "name"),
                Type = GetString(row, "type"),
                OriginalType = GetString(row, "type"),
                ZOrder = (int)GetLong(row, "zorder"),
                Enable = GetBool(row, "enable", true),
                RepeatCount = GetLong(row, "repeatcount", 1),
                DataSource = GetString(row, "datasource"),
                OriginalDataSource = GetString(row, "datasource"),
                IconSource = GetString(row, "iconsource"),
                DisplayRatio = GetString(row, "displayratio"),
                BackgroundColor = GetString(row, "backgroundcolor"),
                BackgroundDrawable = GetString(row, "backgrounddrawable"),
                BackgroundMusic = GetString(row, "backgroundmusic"),
                AudioGroup = GetString(row, "audiogroup"),
                Layout = GetJson<Layout>(row, "layout"),
                Border = GetJson<Border>(row, "border"),
                InAnimation = GetJson<InAnimation>(row, "inanimation"),
                OutAnimation = GetJson<OutAnimation>(row, "outanimation"),
                Constraints = GetJson<List<Constraints>>(row, "constraints"),
                Metadata = GetJsonToken(row, "metadata")
            };
            // A missing or unparseable duration reads as 0; only ARCH_TEXT rows (type compared
            // without case) go through the migration policy with the row's database version, which
            // is null when reached through the object overload, and all other types keep the
            // stored value unchanged.
            long duration = GetLong(row, "duration");
            // Rich-text (ARCH_TEXT) durations were stored in seconds before a known version.
            widgetData.Duration = string.Equals(widgetData.Type, "ARCH_TEXT", StringComparison.OrdinalIgnoreCase)
                ? OldDbDurationMigrationPolicy.NormalizeArchTextWidgetTableDurationMillis(duration, databaseVersion)
                : duration;
            return true;
        }

        /// <summary>
        /// nova_widgetcontainer: uuid, name, zorder, pctype, wctype, pickpolicy, enable,
        /// audiogroup, backgroundcolor, backgrounddrawable, layout, border.
        /// </summary>
        public static bool ConvertToWidgetContainer(IDictionary<string, object> row, out WidgetContainerData widgetContainerData)
        {
            widgetContainerData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // A missing or DBNull pickpolicy becomes "ORDER", but an empty string is kept as it
            // is, because ?? only replaces null.
            widgetContainerData = new WidgetContainerData
            {
                Uuid = uuid,
                Name = GetString(row, "name"),
                ZOrder = (int)GetLong(row, "zorder"),
                PCType = (int)GetLong(row, "pctype"),
                WCtype = GetString(row, "wctype"),
                PickPolicy = GetString(row, "pickpolicy") ?? "ORDER",
                Enable = GetBool(row, "enable", true),
                AudioGroup = GetString(row, "audiogroup"),
                BackgroundColor = GetString(row, "backgroundcolor"),
                BackgroundDrawable = GetString(row, "backgrounddrawable"),
                Layout = GetJson<Layout>(row, "layout"),
                Border = GetJson<Border>(row, "border") ?? new Border()
            };
            // The page music is merged from every container's audio list, so each has one.
            widgetContainerData.Border.AudioListData ??= new AudioListData();
            return true;
        }

        /// <summary>
        /// nova_page: uuid, name, backgroundcolor, image, backgroundtransparent, border.
        /// </summary>
        public static bool ConvertToPage(IDictionary<string, object> row, out PageData pageData)
        {
            pageData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // Border gets the same empty-object fallback as containers, and a missing
            // backgroundtransparent reads as false.
            pageData = new PageData
            {
                Uuid = uuid,
                Name = GetString(row, "name"),
                BackgroundColor = GetString(row, "backgroundcolor"),
                Image = GetString(row, "image"),
                BackgroundTransparent = GetBool(row, "backgroundtransparent", false),
                Border = GetJson<Border>(row, "border") ?? new Border()
            };
            return true;
        }

        /// <summary>
        /// nova_scene: uuid, name, type, enable, backgroundcolor, backgrounddrawable,
        /// backgroundmusic, rules, repeatcount, audiogroup, thumbnail.
        /// </summary>
        public static bool ConvertToScene(IDictionary<string, object> row, out SceneData sceneData)
        {
            sceneData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // Missing rules default to "TIMES" and missing repeatcount to 1, matching the widget
            // default.
            sceneData = new SceneData
            {
                Uuid = uuid,
                Name = GetString(row, "name"),
                Type = GetString(row, "type"),
                Enable = GetBool(row, "enable", true),
                BackgroundColor = GetString(row, "backgroundcolor"),
                BackgroundDrawable = GetString(row, "backgrounddrawable"),
                BackgroundMusic = GetString(row, "backgroundmusic"),
                Rules = GetString(row, "rules") ?? "TIMES",
                RepeatCount = GetLong(row, "repeatcount", 1),
                AudioGroup = GetString(row, "audiogroup"),
                Thumbnail = GetString(row, "thumbnail")
            };
            return true;
        }

        /// <summary>
        /// nova_playlist: uuid, name, width, height, pickpolicy, thumbpath, desc, series, equipment.
        /// </summary>
        public static bool ConvertToPlaylist(IDictionary<string, object> row, out PlayListData playListData)
        {
            playListData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // Unlike widgets, scenes and pages, the playlist keeps its uuid as text from
            // Guid.ToString(), the lowercase hyphenated form, so any lookup by string has to use
            // that form; width and height stay doubles.
            playListData = new PlayListData
            {
                Uuid = uuid.ToString(),
                Name = GetString(row, "name"),
                Width = GetDouble(row, "width"),
                Height = GetDouble(row, "height"),
                PickPolicy = GetString(row, "pickpolicy") ?? "ORDER",
                Thumbpath = GetString(row, "thumbpath"),
                Desc = GetString(row, "desc"),
                Series = GetString(row, "series"),
                Equipment = GetString(row, "equipment")
            };
            return true;
        }

        /// <summary>
        /// nova_schedule_constraint: uuid, name, width, height, devicesn, series, equipment,
        /// remark, filesize, starttime.
        /// </summary>
        public static bool ConvertToSchedule(IDictionary<string, object> row, out ScheduleData scheduleData)
        {
            scheduleData = null;
            if (!TryGetGuid(row, "uuid", out var uuid))
            {
                return false;
            }

            // Schedule uuids are text in the same Guid.ToString() form that
            // ConvertToSchedule2PlayListV2 writes into ScheduleUuid, which is what lets
            // ConvertToSchedule2PlayList compare the two with plain string equality.
            scheduleData = new ScheduleData
            {
                Uuid = uuid.ToString(),
                Name = GetString(row, "name"),
                Width = (int)GetLong(row, "width"),
                Height = (int)GetLong(row, "height"),
                DeviceSn = GetString(row, "devicesn"),
                Series = GetString(row, "series"),
                Equipment = GetString(row, "equipment"),
                Remark = GetString(row, "remark"),
                FileSize = GetLong(row, "filesize"),
                OldStartTime = GetString(row, "starttime")
            };
            return true;
        }

        /// <summary>
        /// nova_relation_schedule2playlist: uuid, scheduleuuid, playlistuuid, constraintid, name,
        /// cron, starttime, endtime, priority, duration, repeatcount, rules, ischeckallday, edittag.
        /// </summary>
        public static bool ConvertToSchedule2PlayListV2(IDictionary<string, object> row, out Schedule2Playlist schedule2Playlist)
        {
            schedule2Playlist = null;
            // Both foreign keys must be valid GUIDs; the || stops at the first failure, so
            // playlistUuid is only read after both checks have passed.
            if (!TryGetGuid(row, "scheduleuuid", out var scheduleUuid) || !TryGetGuid(row, "playlistuuid", out var playlistUuid))
            {
                return false;
            }

            // A relation row without a usable uuid gets a fresh random one, so converting the same
            // row twice yields two different relation uuids.
            schedule2Playlist = new Schedule2Playlist
            {
                Uuid = TryGetGuid(row, "uuid", out var uuid) ? uuid.ToString() : Guid.NewGuid().ToString(),
                ScheduleUuid = scheduleUuid.ToString(),
                PlaylistUuid = playlistUuid.ToString(),
                ConstraintId = (int)GetLong(row, "constraintid"),
                ConstraintName = GetString(row, "name"),
                ConstraintCron = GetString(row, "cron"),
                ConstraintStartTime = GetString(row, "starttime"),
                ConstraintEndTime = GetString(row, "endtime"),
                ConstraintPriority = (int)GetLong(row, "priority"),
                ConstraintDuration = (int)GetLong(row, "duration"),
                ConstraintRepeatCount = (int)GetLong(row, "repeatcount"),
                ConstraintRules = GetString(row, "rules"),
                ConstraintIsCheckAllDay = GetBool(row, "ischeckallday", false),
                ConstraintEditTag = GetString(row, "edittag")
            };
            return true;
        }

        /// <summary>
        /// Relation of <paramref name="scheduleData"/>: a copy of the read relation when it belongs
        /// to this schedule. <paramref name="dicHandlePlayLists"/> records the pairs already made
        /// (schedule|relation), so the same relation is not added twice for one schedule.
        /// </summary>
        public static bool ConvertToSchedule2PlayList(Schedule2Playlist relation, ScheduleData scheduleData,
            out Schedule2Playlist schedule2Playlist, ref Dictionary<string, string> dicHandlePlayLists)
        {
            schedule2Playlist = null;
            // The schedule match is an ordinal string comparison of the two uuid texts, so it
            // relies on both sides having been formatted the same way.
            if (relation == null || scheduleData == null || relation.ScheduleUuid != scheduleData.Uuid)
            {
                return false;
            }

            // The key pairs the schedule uuid with the relation uuid, for example "a1…|b2…"; the
            // stored value is the playlist uuid. The dictionary must be non-null, and it is only
            // filled, never replaced, despite being passed by ref.
            var key = scheduleData.Uuid + "|" + relation.Uuid;
            if (dicHandlePlayLists.ContainsKey(key))
            {
                // A pair seen before returns false with a null result, just like a relation that
                // belongs to another schedule, so callers cannot tell the two cases apart from the
                // return value.
                return false;
            }

            dicHandlePlayLists[key] = relation.PlaylistUuid;
            // The copy takes the caller's ScheduleData.Uuid rather than the relation's own field;
            // after the check above the two strings are equal.
            schedule2Playlist = new Schedule2Playlist
            {
                Uuid = relation.Uuid,
                ScheduleUuid = scheduleData.Uuid,
                PlaylistUuid = relation.PlaylistUuid,
                ConstraintId = relation.ConstraintId,
                ConstraintName = relation.ConstraintName,
                ConstraintCron = relation.ConstraintCron,
                ConstraintStartTime = relation.ConstraintStartTime,
                ConstraintEndTime = relation.ConstraintEndTime,
                ConstraintPriority = relation.ConstraintPriority,
                ConstraintDuration = relation.ConstraintDuration,
                ConstraintRepeatCount = relation.ConstraintRepeatCount,
                ConstraintRules = relation.ConstraintRules,
                ConstraintIsCheckAllDay = relation.ConstraintIsCheckAllDay,
                ConstraintEditTag = relation.ConstraintEditTag
            };
            return true;
        }

        /// <summary>
        /// nova_screenproto: sn, aliasname, ipaddress, productname, password, tcpport. The
        /// password is carried over only when the old program remembered passwords.
        /// </summary>
        public static bool ConvertToDeviceModel(IDictionary<string, object> row, bool isRemeberPassword, out DeviceModel deviceModel)
        {
            deviceModel = null;
            // Devices are identified by serial number rather than uuid; a blank or whitespace sn
            // rejects the row.
            var sn = GetString(row, "sn");
            if (string.IsNullOrWhiteSpace(sn))
            {
                return false;
            }

            // The alias falls back to the serial number, and every converted device starts as an
            // offline terminal whatever the old row held.
            deviceModel = new DeviceModel
            {
                Sn = sn,
                AliasName = GetString(row, "aliasname") ?? sn,
                IpAddress = GetString(row, "ipaddress"),
                ProductName = GetString(row, "productname"),
                TcpPort = (int)GetLong(row, "tcpport"),
                DeviceType = DeviceType.Terminal,
                Status = DeviceStatus.Offline
            };
            // When passwords were not remembered, Password is left at whatever DeviceModel
            // initialises it to.
            if (isRemeberPassword)
            {
                deviceModel.Password = GetString(row, "password");
            }
            return true;
        }

        private static object? GetValue(IDictionary<string, object> row, string column)
        {
            // An exact-key hit uses the dictionary's own comparer and is the fast path; DBNull is
            // turned into null so every reader treats it like an absent column.
            if (row.TryGetValue(column, out var value))
            {
                return value is DBNull ? null : value;
            }

            // The fallback is a linear, case-insensitive scan; if several keys differ only by
            // case, the first one in enumeration order wins.
            foreach (var pair in row)
            {
                if (string.Equals(pair.Key, column, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value is DBNull ? null : pair.Value;
                }
            }

            return null;
        }

        private static string? GetString(IDictionary<string, object> row, string column)
        {
            // Non-text values are turned into text with ToString(), so a long 5 becomes "5".
            return GetValue(row, column)?.ToString();
        }

        private static long GetLong(IDictionary<string, object> row, string column, long defaultValue = 0)
        {
            var value = GetValue(row, column);
            // Doubles are truncated toward zero (2.9 gives 2, -2.9 gives -2) and booleans become 1
            // or 0; other values go through long.TryParse on their text, so "12" gives 12 while
            // "1.5" or "abc" give the default.
            return value switch
            {
                null => defaultValue,
                long l => l,
                int i => i,
                double d => (long)d,
                bool b => b ? 1 : 0,
                _ => long.TryParse(value.ToString(), out var parsed) ? parsed : defaultValue
            };
        }

        private static double GetDouble(IDictionary<string, object> row, string column)
        {
            var value = GetValue(row, column);
            // Text is parsed with the invariant culture and float style, so "1.5" gives 1.5 and
            // "1,5" gives 0. There is no bool case, so True reads as "True" and fails to parse,
            // which yields 0.
            return value switch
            {
                null => 0,
                double d => d,
                long l => l,
                int i => i,
                _ => double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var parsed) ? parsed : 0
            };
        }

        private static bool GetBool(IDictionary<string, object> row, string column, bool defaultValue)
        {
            var value = GetValue(row, column);
            // Non-null text goes through bool.TryParse, which accepts "true" or "False" in any
            // case; failing that, only the exact text "1" is true. Unparseable text such as "yes"
            // therefore gives false, not the default: an enable column holding "yes" disables the
            // object even though enable defaults to true.
            return value switch
            {
                null => defaultValue,
                bool b => b,
                long l => l != 0,
                int i => i != 0,
                _ => bool.TryParse(value.ToString(), out var parsed) ? parsed : value.ToString() == "1"
            };
        }

        private static bool TryGetGuid(IDictionary<string, object> row, string column, out Guid guid)
        {
            guid = Guid.Empty;
            var value = GetValue(row, column);
            // A Guid value or a 16-byte blob counts only when it is not Guid.Empty, and the blob
            // is read with the Guid(byte[]) constructor's byte order. A byte array of any other
            // length falls through to the text branch, where its type name fails to parse. The
            // text branch accepts whatever Guid.TryParse accepts.
            return value switch
            {
                Guid g => (guid = g) != Guid.Empty,
                byte[] bytes when bytes.Length == 16 => (guid = new Guid(bytes)) != Guid.Empty,
                _ => value != null && Guid.TryParse(value.ToString(), out guid)
            };
        }

        private static T? GetJson<T>(IDictionary<string, object> row, string column) where T : class
        {
            // Blank text and the text of a non-string value both pass through here; a column that
            // held a number would fail to parse as an object and come back null.
            var json = GetString(row, column);
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                // The JSON literal null also deserialises to null, so callers see the same result
                // for absent, blank, "null" and malformed columns.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static JToken? GetJsonToken(IDictionary<string, object> row, string column)
        {
            var json = GetString(row, column);
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                // Unlike GetJson, this keeps the metadata as an untyped token, so fields unknown
                // to the model survive; malformed text raises a JsonException subtype that is
                // mapped to null below.
                return JToken.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
