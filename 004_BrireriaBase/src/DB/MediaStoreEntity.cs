/*
 * Maps one row of the MediaStore table, extending DBBaseEntity with a media item's identity, file
 * and thumbnail paths, size, dimensions, Md5 checksum, extra JSON, an AI flag and a last write
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brireria.Base.DB.DAL.DBModels
{
    /// <summary>
    /// A media file imported into the media store; MediaType holds the MediaStoreType name.
    /// </summary>
    [Table("MediaStore")]
    public class MediaStoreEntity : DBBaseEntity
    {
        /// <summary>
        /// Uuid is the table's only key; FilePath and Md5 carry no key or uniqueness attribute, so
        /// two rows may share them.
        /// </summary>
        [Key]
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string MediaType { get; set; }
        public string FilePath { get; set; }
        public string ThumbPath { get; set; }
        public long FileSize { get; set; }
        public long Duraion { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Md5 { get; set; }
        public string ExtraJson { get; set; }
        public bool IsAiGenerated { get; set; }
        public DateTime LastWriteTime { get; set; }
    }
}
