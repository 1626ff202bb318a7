/*
 * Converts media library records between the database entity MediaStoreEntity and the UI model
 * WidgetMediaStore, and maps a stored media type to the widget kind. ToMediaStoreModel parses the
 * entity's MediaType string into MediaStoreType, copies the fields and works out the resolution,
 * file existence and thumbnail state. ToMediaStoreEntity copies the fields back and writes the
 * type as its enum name, so the string parses again on the next read. Both return null on null
 * input, and on any exception they log the message and return null.
 */
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models.Enum;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.Models;
using System;
using System.IO;

namespace Brireria.UI.Program.DataAccess
{
    public static class ConvertMediaModel
    {
        /// <summary>
        /// 将MediaStoreEntity转换成WidgetMediaStore
        /// </summary>
        /// <param name="model">Entity模型</param>
        /// <returns></returns>
        public static WidgetMediaStore ToMediaStoreModel(MediaStoreEntity? model)
        {
            if (model == null)
            {
                return null;
            }
            try
            {

                // Enum.Parse is case-sensitive and throws on an unknown MediaType string. That
                // exception is caught below, so the whole conversion returns null.
                // ConvertMediaType then picks the widget kind; for example, a WORD entity becomes
                // an OfficeControl widget.
                WidgetMediaStore widget = new WidgetMediaStore(ConvertMediaType((MediaStoreType)Enum.Parse(typeof(MediaStoreType), model.MediaType)), model.Name);
                widget.FileName = model.Name;
                // The type is parsed again to keep the exact stored type, because the widget kind
                // above no longer tells Word, Excel and PPT apart.
                widget.FileExtendType = (MediaStoreType)Enum.Parse(typeof(MediaStoreType), model.MediaType);
                widget.FilePath = model.FilePath;
                widget.ThumbnailPath = model.ThumbPath;
                widget.FileSize = model.FileSize;
                widget.DurationTimeNum = model.Duraion;
                widget.Width = model.Width;
                widget.Height = model.Height;
                widget.Md5 = model.Md5;
                widget.ExtraJson = model.ExtraJson;
                widget.IsAiGenerated = model.IsAiGenerated;
                widget.GuidStr = model.Uuid;
                widget.ImportTime = model.CreatedTime;
                widget.LastUpdateTime = model.LastWriteTime;

                // Written as width*height; for example, 1920 and 1080 give "1920*1080".
                widget.Resolution = model.Width.ToString() + "*" + model.Height.ToString();

                // Checked on disk at conversion time, so a record whose file was moved or deleted
                // still converts but is marked missing.
                widget.IsExist = File.Exists(model.FilePath);
                // The string compare is case-sensitive, so only the exact name "VIDEO" shows a
                // duration.
                widget.IsVisDurationTime = model.MediaType == MediaStoreType.VIDEO.ToString() ? true : false;

                // An existing thumbnail marks the item as loaded, and without one it stays
                // unloaded. IsProcessed is cleared in both branches.
                if (File.Exists(model.ThumbPath))
                {
                    widget.IsProcessed = false;
                    widget.IsLoadcompleted = true;
                }
                else
                {
                    widget.IsProcessed = false;
                    widget.IsLoadcompleted = false;
                }

                return widget;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ToMediaStoreEntity转换失败: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 将WidgetMediaStore转换成MediaStoreEntity
        /// </summary>
        /// <param name="model">MediaStore模型</param>
        /// <returns></returns>
        public static MediaStoreEntity ToMediaStoreEntity(WidgetMediaStore model)
        {
            // 重复进入导致数据不正确
            if (model == null)
            {
                return null;
            }
            try
            {
                // Resolution, IsExist and the load flags are worked out on read and are not
                // written back to the entity.
                var mediaStoreEntity = new MediaStoreEntity()
                {
                    Name = model.FileName,
                    MediaType = model.FileExtendType.ToString(),
                    FilePath = model.FilePath,
                    ThumbPath = model.ThumbnailPath,
                    FileSize = model.FileSize,
                    Duraion = model.DurationTimeNum,
                    Width = model.Width,
                    Height = model.Height,
                    Md5 = model.Md5,
                    ExtraJson = model.ExtraJson,
                    IsAiGenerated = model.IsAiGenerated

                };
                // ImportTime, GuidStr and LastUpdateTime map onto CreatedTime, Uuid and
                // LastWriteTime, the reverse of ToMediaStoreModel. Uuid is the key MediaStoreDB
                // uses for delete, lookup and count.
                mediaStoreEntity.CreatedTime = model.ImportTime;
                mediaStoreEntity.Uuid = model.GuidStr;
                mediaStoreEntity.LastWriteTime = model.LastUpdateTime;
                return mediaStoreEntity;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("mediaStoreEntity转换失败: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// 文件类型转换
        /// </summary>
        /// <param name="fileExtendType"></param>
        /// <returns></returns>
        public static MediaTypeEnum ConvertMediaType(MediaStoreType fileExtendType)
        {
            // Word, Excel and Power Point files all collapse to OfficeControl, and any other
            // value maps to None.
            switch (fileExtendType)
            {
                case MediaStoreType.PICTURE:
                    return MediaTypeEnum.PICTURE;
                case MediaStoreType.VIDEO:
                    return MediaTypeEnum.VIDEO;
                case MediaStoreType.GIF:
                    return MediaTypeEnum.GIF;
                case MediaStoreType.WORD:
                case MediaStoreType.EXCEL:
                case MediaStoreType.PPT:
                    return MediaTypeEnum.OfficeControl;
                case MediaStoreType.Table:
                    return MediaTypeEnum.TABLE;
                case MediaStoreType.DATABASE:
                    return MediaTypeEnum.DATABASE;
                case MediaStoreType.AUDIO:
                    return MediaTypeEnum.AUDIO;
                default:
                    return MediaTypeEnum.None;
            }
        }
    }
}
