using Brireria.Base.Utils.Helper;

namespace Brireria.Base.Uitls;

/// <summary>
/// 用于管理文件的MD5值缓存
/// 单例模式确保在整个应用程序中只有一个缓存实例
///</summary>
public class Md5StorageHelper
{
    // 单例仓储实例用于管理文件MD5值的持久化存储
    private readonly SharePreference _sp;
    // 单例实例，使用静态变量持有，确保只有一个Md5StorageHelper实例
    private static Md5StorageHelper? _instance;

    // 私有构造函数，初始化SharePreference实例
    private Md5StorageHelper()
    {
        // All entries share the "md5Storage" store, keyed by file path.
        _sp = SharePreference.GetInstance("md5Storage");
    }

    /// <summary>
    /// 获取Md5StorageHelper的单例实例
    /// 如果实例尚未创建，则创建并返回
    /// </summary>
    public static Md5StorageHelper Instance
    {
        // Lazy creation without locking; concurrent first use may create two instances.
        get { return _instance ??= new Md5StorageHelper(); }
    }

    /// <summary>
    /// 将文件的路径和MD5值保存到本地存储
    /// </summary>
    /// <param name="path">文件的路径</param>
    /// <param name="md5">与文件对应的MD5值</param>
    public void SaveMd5(string path, string md5)
    {
        _sp.SetValue(path, md5);
    }

    /// <summary>
    /// 根据文件的路径获取保存的MD5值
    /// </summary>
    /// <param name="path">文件的路径</param>
    /// <returns>返回与路径对应的MD5值</returns>
    public string GetMd5(string path)
    {
        return _sp.GetValue(path);
    }

    /// <summary>
    /// 尝试按key获取已保存的MD5值。
    /// </summary>
    public bool TryGetMd5(string path, out string value)
    {
        // Callers that cannot tell a missing key from a stored value should use this instead of
        // GetMd5.
        return _sp.TryGetValue(path, out value);
    }

}
