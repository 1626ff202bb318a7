/*
 * Extension methods map between the stored PlaylistEntity row and the in-memory PlayListData.
 * Reading deserializes the entity's PlaylistJson, then overwrites the metadata fields from the
 * entity's columns. Writing copies those fields back into a new entity and serializes the model
 * into PlaylistJson. Both directions run Utils.NormalizeWidgetRepeatCount, and the total duration
 * travels in its own TotalDuration column rather than only in the JSON.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Entity;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Program.Convert
{
    public static class ConvertPlayListData
    {
        /// <summary>
        /// 数据库模型转为播单数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static PlayListData ToPlayListData(this PlaylistEntity model)
        {
            if (model != null)
            {
                var playListData = new PlayListData();
                // The ProgramType column picks the JSON shape, so a JT playlist comes back as a
                // JtPlayListData object, typed as PlayListData, and later type checks still see
                // the derived type.
                PlayListData deserialized = model.ProgramType == ProgramType.JtProgram
                    ? iJsonConvert.DeserializeObject<JtPlayListData>(model.PlaylistJson)
                    : iJsonConvert.DeserializeObject<PlayListData>(model.PlaylistJson);
                // If deserialization yields null, the empty PlayListData created above is kept so
                // the column values below still fill it.
                if (deserialized != null)
                {
                    playListData = deserialized;
                }

                // These assignments run after deserialization, so the column values replace
                // whatever the same fields held inside the JSON.
                playListData.Uuid = model.Uuid;
                playListData.Name = model.Name;
                playListData.PickPolicy = model.PickPolicy;
                playListData.Width = model.Width;
                playListData.Height = model.Height;
                playListData.Thumbpath = model.Thumbpath;
                playListData.Desc = model.Desc;
                playListData.RisplayScreen = model.RisplayScreen;
                playListData.Series = model.Series;
                playListData.Equipment = model.Equipment;
                playListData.DesktopUpdatetime = model.UpdateTime;
                playListData.DesktopCreatetime = model.CreatedTime;
                playListData.ProgramType = model.ProgramType;

                Utils.NormalizeWidgetRepeatCount(playListData);
                playListData.ApplyTotalDurationFromDatabase(model.TotalDuration);
                return playListData;
            }
            // A null entity gives an empty PlayListData, never null; ToPlayList, by contrast,
            // returns null for null input.
            return new PlayListData();
        }

        /// <summary>
        /// PlayListData转数据库模型
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static PlaylistEntity? ToPlayList(this PlayListData model)
        {
            if (model != null)
            {
                var entity = new PlaylistEntity();
                entity.Uuid = model.Uuid;
                entity.Name = model.Name;
                entity.PickPolicy = model.PickPolicy;
                entity.Width = model.Width;
                entity.Height = model.Height;
                entity.Thumbpath = model.Thumbpath;
                entity.Desc = model.Desc;
                entity.RisplayScreen = model.RisplayScreen;
                entity.Series = model.Series;
                entity.Equipment = model.Equipment;
                entity.CreatedTime = model.DesktopCreatetime;
                // UpdateTime is not assigned here, so the new entity keeps that property's
                // default.
                entity.ProgramType = model.ProgramType;

                PlayListData? pkgToSave = null;
                // Passing the JtPlayListData as its own type makes CopyObject work on the derived
                // type rather than on the base PlayListData.
                if (model is JtPlayListData jtModel)
                {
                    pkgToSave = iJsonConvert.CopyObject(jtModel);
                }
                else
                {
                    pkgToSave = iJsonConvert.CopyObject(model);
                }

                // With a copy, normalization runs on the copy; only when CopyObject returns null
                // is the caller's model itself normalized and serialized.
                if (pkgToSave != null)
                {
                    Utils.NormalizeWidgetRepeatCount(pkgToSave);
                    entity.PlaylistJson = iJsonConvert.SerializeObject(pkgToSave);
                }
                else
                {
                    Utils.NormalizeWidgetRepeatCount(model);
#pragma warning disable CA1416 // 验证平台兼容性
                    if (model is JtPlayListData jtFallback)
                    {
                        entity.PlaylistJson = iJsonConvert.SerializeObject(jtFallback);
                    }
                    else
                    {
                        entity.PlaylistJson = iJsonConvert.SerializeObject(model);
                    }
#pragma warning restore CA1416 // 验证平台兼容性
                }
                // The total duration is computed from the model passed in, not from the normalized
                // copy.
                entity.TotalDuration = Utils.GetTotalDurationByPlayListData(model);

                return entity;
            }
            return null;
        }
    }
}
