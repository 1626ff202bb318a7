namespace Main.Startup
{
    /// <summary>
    /// 启动流程中的升级提示模式
    /// </summary>
    public enum StartupUpgradeMode
    {
        /// <summary>
        /// 普通启动
        /// </summary>
        None = 0,

        /// <summary>
        /// 旧数据库迁移
        /// </summary>
        LegacyDbMigration = 1,

        /// <summary>
        /// 节目时长补算
        /// </summary>
        PlaylistDurationBackfill = 2
    }
}
