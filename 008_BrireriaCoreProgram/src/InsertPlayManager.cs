using Brireria.Core.Program.Models;

namespace Brireria.Core.Program
{
    /// <summary>
    /// Singleton facade over the insert-play table, keyed by Uuid. It converts between the
    /// InsertPlay model and its entity.
    /// </summary>
    public class InsertPlayManager : Brireria.Base.Utils.Models.NormalSingleton<InsertPlayManager>
    {
        private readonly DbAccess.DataAccess.InsertPlayAccess _insertPlayAccess = new();
        /// <summary>
        /// 添加插播
        /// </summary>
        /// <param name="data"> 插播数据</param>
        /// <returns>true 成功  false 失败</returns>
        public bool AddInsertPlay(InsertPlay data) => _insertPlayAccess.Insert(data.ToInsertPlayEntity()) != null;

        /// <summary>
        /// 通过UUID删除插播
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns>true 成功  false 失败</returns>
        public bool DeleteInsertPlay(string uuid) => _insertPlayAccess.Delete(r => r.Uuid == uuid);

        /// <summary>
        /// 更新插播数据
        /// </summary>
        /// <param name="data"> 插播数据</param>
        /// <returns>true 成功  false 失败</returns>
        public bool ModifyInsertPlay(InsertPlay data)
        {
            return _insertPlayAccess.Update(data.ToInsertPlayEntity());
        }

        /// <summary>
        /// 获得插播列表
        /// </summary>
        /// <returns></returns>
        public List<InsertPlay> QueryInsertPlays()
        {
            // If Entities is null, an empty list is returned. ToList loads every row before the
            // conversion runs.
            return _insertPlayAccess.Entities == null ? [] : [.. _insertPlayAccess.Entities.ToList().Select(r => r.ToInsertPlay())];
        }

        /// <summary>
        /// 通过UUID获得插播
        /// </summary>
        /// <param name="uuid"> 插播uuid</param>
        /// <returns>playlistData 成功  null 失败</returns>
        public InsertPlay? QueryInsertPlay(string uuid)
        {
            // If several rows share the uuid, the first row returned is used. If no row matches,
            // null is returned.
            var entity = _insertPlayAccess.Select(r => r.Uuid == uuid).FirstOrDefault();
            if (entity == null)
                return null;

            return entity.ToInsertPlay();
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns> true存在  false不存在  </returns>
        public bool IsExist(string uuid) => _insertPlayAccess.Count(r => r.Uuid == uuid) > 0;
    }
}
