/*
 * Reads and writes media library records through MediaStoreDataAccess and converts them with
 * ConvertMediaModel at each boundary. Deletes, single lookups and existence checks find a record
 * by matching its Uuid against the widget's GuidStr.
 */
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Base.Utils.Models.Enum;
using Brireria.Core.Program.DbAccess.Media;
using Brireria.UI.Program.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brireria.UI.Program.DataAccess
{
    public class MediaStoreDB : NormalSingleton<MediaStoreDB>
    {
        readonly MediaStoreDataAccess dataAccess = new MediaStoreDataAccess();

        public bool AddMediaStore(WidgetMediaStore data)
        {
            // Success means Insert returned a non-null result.
            return dataAccess.Insert(ConvertMediaModel.ToMediaStoreEntity(data)) != null;
        }

        public bool DeleteMediaStore(WidgetMediaStore data)
        {
            // Matches records on Uuid alone; no entity conversion is needed for a delete.
            return dataAccess.Delete(r => r.Uuid == data.GuidStr);
        }

        public bool ModifyMediaStore(WidgetMediaStore data)
        {
            return dataAccess.Update(ConvertMediaModel.ToMediaStoreEntity(data));
        }


        public List<WidgetMediaStore>? QueryMediaStoreListsByType(List<MediaStoreType> types)
        {
            // Returns null rather than an empty list when the entity set is unavailable. A null
            // Select result, by contrast, becomes an empty list below.
            if (dataAccess.Entities == null)
            {
                return null;
            }
            // Types are compared by enum name because MediaType is stored as that string; for
            // example, [VIDEO, GIF] matches rows whose MediaType is "VIDEO" or "GIF".
            var typeStrList = types.Select(r => r.ToString()).ToList();
            var list = dataAccess.Select(x => typeStrList.Contains(x.MediaType))?.ToList();
            if (list == null)
            {
                list = new List<MediaStoreEntity>();
            }
            // Rows that fail conversion stay in the list as null entries instead of being dropped.
            return list.Select(r => ConvertMediaModel.ToMediaStoreModel(r)).ToList();
        }

        public WidgetMediaStore? QueryMediaStoreList(string guid)
        {
            // Takes the first record with this Uuid, so duplicate Uuids resolve to whichever
            // record the query returns first.
            var list = dataAccess.Select(r => r.Uuid == guid).FirstOrDefault<MediaStoreEntity>();
            if (list == null)
            {
                return null;
            }
            return ConvertMediaModel.ToMediaStoreModel(list);
        }

        public bool IsExist(WidgetMediaStore data)
        {

            // Any count above zero counts as present.
            var count = dataAccess.Count(r => r.Uuid == data.GuidStr);
            if (count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }


        }
    }
}
