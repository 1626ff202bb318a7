/*
 * Builds and maintains the application's font catalogue: one bundled default font, the fonts
 * listed in the machine-wide and current-user Windows font registry keys, and a short
 * most-recently-used list. The constructor loads the bundled font file and reads the registry. It
 * registers each font with the grid control's FontManager and fills the observable list behind
 * FontListView. It then loads the recent list and works out display names. RefreshInstalledFonts
 * takes a snapshot on the UI dispatcher, scans the registry and computes a RefreshDiff in a task
 * started through TaskAsyncHelper.Run, then applies the diff on the dispatcher so that
 * _fontInfoDic, _systemFontInfoList, FontList and FontManager stay in step. Recent-font changes
 * set IsRecent and RecentOrder on each entry, save the list as JSON through SharePreference,
 * refresh the view and raise RecentFontsChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Microsoft.Win32;
using Microsoft.Practices.Composite;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Program.Models;
using unvell.ReoGrid.FontFamilyManager;

namespace Brireria.Core.Program.Helper;

/// <summary>
/// 字体管理器（单例模式）
/// 管理默认字体列表、自定义字体列表和最近使用的字体
/// </summary>
public class CustomFontManager : INotifyPropertyChanged
{
    #region 常量定义

    /// <summary>
    /// 线程安全锁
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// 默认字体名称（与打包的字体文件一致）
    /// </summary>
    public static readonly string DefaultFontName = "HONOR Sans CN";

    /// <summary>
    /// 系统字体目录路径
    /// </summary>
    private static readonly string SystemFontsDirectory = 
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

    /// <summary>
    /// 用户字体目录路径
    /// </summary>
    private static readonly string UserFontsDirectory = 
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            @"Microsoft\Windows\Fonts");

    #endregion

    #region 字段

    /// <summary>
    /// 当前最近使用字体偏好存储键
    /// </summary>
    private const string RecentFontPreferenceKey = "RecentFontFamilyNames";

    /// <summary>
    /// 最近使用字体数量上限
    /// </summary>
    private const int MaxRecentFontCount = 5;

    /// <summary>
    /// Name of the SharePreference store. One store holds both the custom font paths, keyed by
    /// family name, and the JSON recent list under RecentFontPreferenceKey.
    /// </summary>
    private const string FontConfigSaveFilePath = "CustomFontSP";

    /// <summary>
    /// Created on first read of Instance and kept for the life of the process.
    /// </summary>
    private static CustomFontManager? _instance;

    /// <summary>
    /// Holds the recent family names with the most recent at index 0. It stays null until the
    /// constructor assigns it from LoadRecentFontFamilyNames. RecordRecentFont and loading both cap
    /// it at MaxRecentFontCount, but RestoreRecentFonts copies its input as it is.
    /// </summary>
    private List<string> _recentFontFamilyNames = null!;

    /// <summary>
    /// Built lazily by the FontListView getter, so it stays null until a first read. Every
    /// `_fontListView?.Refresh()` call does nothing until then.
    /// </summary>
    private ICollectionView? _fontListView;

    /// <summary>
    /// 用于控制字体刷新操作的标志，防止重复执行
    /// </summary>
    private bool _isRefreshing;

    /// <summary>
    /// 默认字体列表
    /// </summary>
    public readonly List<TerminalFontInfo> DefaultFontInfoList;

    /// <summary>
    /// 系统字体列表
    /// </summary>
    private readonly List<TerminalFontInfo> _systemFontInfoList;

    /// <summary>
    /// 字体信息字典（FontFamilyName -> TerminalFontInfo）
    /// </summary>
    private readonly Dictionary<string, TerminalFontInfo> _fontInfoDic;

    /// <summary>
    /// Raw order is the default fonts, then the system fonts sorted by name, then anything appended
    /// by ApplyRefreshDiff. The on-screen order comes only from the view's CustomSort.
    /// </summary>
    private ObservableCollection<TerminalFontInfo> _fontList = [];

    #endregion

    #region 属性

    /// <summary>
    /// 字体管理器单例实例（线程安全的延迟初始化）
    /// </summary>
    public static CustomFontManager Instance
    {
        get
        {
            // The unlocked check keeps reads after creation lock-free. The `??=` inside the lock
            // stops two threads that both saw null from building two instances.
            if (_instance == null)
            {
                lock (_lock)
                {
                    // 双重检查锁定，确保线程安全
                    _instance ??= new CustomFontManager();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// 字体列表视图（支持排序和过滤）
    /// 最近使用的字体置顶，其余按字母排序
    /// </summary>
    public ICollectionView FontListView
    {
        get
        {
            if (_fontListView == null)
            {
                // GetDefaultView returns the one shared default view for this collection, so every
                // binding that uses the collection's default view sees the same sort.
                _fontListView = CollectionViewSource.GetDefaultView(FontList);

                // CustomSort is set only on a ListCollectionView, which is the view WPF creates
                // for list collections such as ObservableCollection. The ordering itself comes
                // from FontComparer.
                if (_fontListView is ListCollectionView listView)
                {
                    listView.CustomSort = new FontComparer();
                }
            }
            return _fontListView;
        }
        set
        {
            // A view assigned through this setter keeps whatever sort it already has, because
            // FontComparer is attached only on the lazy path.
            if (_fontListView != value)
            {
                _fontListView = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// 字体普通列表（只读）
    /// </summary>
    private ObservableCollection<TerminalFontInfo> FontList
    {
        get => _fontList;
        set => SetField(ref _fontList, value);
    }

    /// <summary>
    /// 获取所有字体列表
    /// </summary>
    public List<TerminalFontInfo> AllFontList => [.. FontList];

    /// <summary>
    /// 最近使用的字体名称列表（按时间降序）
    /// </summary>
    public IReadOnlyList<string> RecentFontFamilyNames => _recentFontFamilyNames.AsReadOnly();

    #endregion

    #region 事件

    /// <summary>
    /// Raised after recent state is updated, after a language change, and after a refresh that
    /// changed the font set.
    /// </summary>
    public event EventHandler? RecentFontsChanged;

    #endregion

    #region 初始化

    /// <summary>
    /// 获取默认字体列表（打包在程序目录中的字体）
    /// </summary>
    /// <returns>默认字体信息列表</returns>
    public static List<TerminalFontInfo> GetDefaultFontInfoList()
    {
        // The bundled font sits under the startup folder in Config\Font.
        var fontFolder = Path.Combine(CommonFolderHelper.DefaultStartupFolder, "Config", "Font");
        return
        [
            new TerminalFontInfo
            {
                // FontFamilyName starts as DefaultFontName. The constructor overwrites it with the
                // family name read from the file when that file can be loaded.
                SerialNum = 0,
                FontDisplayName = "Default Font",
                FontPath = Path.Combine(fontFolder, "HONORSansCN-Regular.ttf"),
                IsLocalAdd = false,
                FontFamilyName = DefaultFontName,
                FontType = FontType.Default
            }
        ];
    }

    /// <summary>
    /// 私有构造函数（单例模式）
    /// 初始化默认字体列表和系统字体列表，并合并到字体列表
    /// </summary>
    private CustomFontManager()
    {
        DefaultFontInfoList = GetDefaultFontInfoList();

        // 初始化默认字体
        foreach (var defaultFont in DefaultFontInfoList)
        {
            // AddFontToSystem returns null when the file is missing. The entry is then skipped,
            // keeping its preset name with no FontFamily and no FontManager registration.
            var fontFamily = AddFontToSystem(defaultFont.FontPath!);
            if (fontFamily == null)
            {
                continue;
            }
            var fontFamilyName = fontFamily.Name;
            defaultFont.FontFamilyName = fontFamilyName;
            // Builds the WPF family from the file's URI plus a "./#Name" reference, so it names
            // the family read from the file rather than any installed font.
            defaultFont.FontFamily = new FontFamily(new Uri(defaultFont.FontPath ?? ""), "./#" + defaultFont.FontFamilyName);

            // 关联字体管理和Grid控件使用的字体管理
            FontManager.Instance.AddFont(defaultFont.FontFamilyName, defaultFont.FontPath!);
        }

        // 获取系统字体列表
        _fontInfoDic = GetSystemFontList();
        // The list is a copy of the dictionary values, so sorting or removing from it leaves
        // _fontInfoDic unchanged.
        _systemFontInfoList = [.. _fontInfoDic.Values];
        _systemFontInfoList.Sort((x, y) => string.Compare(x.FontFamilyName, y.FontFamilyName, StringComparison.Ordinal));

        // 关联字体管理和Grid控件使用的字体管理
        foreach (var font in _systemFontInfoList)
        {
            // Every system font that survived filtering is also registered with the grid's
            // FontManager under its family name and path.
            FontManager.Instance.AddFont(font.FontFamilyName, font.FontPath!);
        }

        // 初始化字体列表
        FontList.AddRange(DefaultFontInfoList);
        // Default fonts go in first. RefreshAllFontDisplayNames lets the earliest member of a
        // duplicate group keep its plain name, so the default font wins any clash.
        FontList.AddRange(GetAllSystemFont());
        FontList.AddRange(GetAllCustomFont());

        // A language switch changes the names FontDisplayName works out, so display names and
        // duplicate suffixes are recomputed.
        CommonAppConfig.AppLanguageChanged += OnLanguageChanged;

        // The recent list must be loaded before UpdateRecentFontsState reads it to mark entries,
        // and display names are computed only after FontList is fully populated.
        _recentFontFamilyNames = LoadRecentFontFamilyNames();
        RefreshAllFontDisplayNames();
        UpdateRecentFontsState();
    }

    /// <summary>
    /// Recomputes names, then re-sorts the view so the new names take effect, then notifies
    /// listeners of the recent list, whose shown names may have changed.
    /// </summary>
    private void OnLanguageChanged(object? sender, LanguageType e)
    {
        RefreshAllFontDisplayNames();
        _fontListView?.Refresh();
        RaiseRecentFontsChanged();
    }

    /// <summary>
    /// 重新计算所有字体的 FontDisplayName。
    /// </summary>
    private void RefreshAllFontDisplayNames()
    {
        // 默认字体直接跳过
        foreach (var font in FontList)
        {
            // Every font except the default one has its display name cleared, so that
            // FontDisplayName works out the name for the current language again. The default font
            // keeps its preset text, "Default Font".
            if (font.FontFamilyName != DefaultFontName)
            {
                font.FontDisplayName = string.Empty;
            }
        }

        // The duplicate groups below compare the names FontDisplayName works out.
        var candidateFonts = new List<(TerminalFontInfo Font, string DisplayName)>();

        foreach (var font in FontList)
        {
            var displayName = font.FontDisplayName;
            candidateFonts.Add((font, displayName));
        }

        // 找出 FontDisplayName 重复的组（不区分大小写）
        var duplicateGroups = candidateFonts
            .GroupBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .ToList();

        // 对每组重复项加后缀
        foreach (var group in duplicateGroups)
        {
            // GroupBy keeps FontList order inside each group, so the first font listed in a group
            // keeps its name unchanged.
            int index = 0;
            // Taken names are tracked per group only, case-insensitively. Example: three fonts
            // whose display name and family name are all "Foo" come out as "Foo", "Foo (1)" and
            // "Foo (2)".
            var assignedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (font, displayName) in group)
            {
                if (index == 0)
                {
                    // 第一个不加后缀
                    assignedNames.Add(displayName);
                }
                else
                {
                    // 如果 FontFamilyName 也已被占用，再递增找空位
                    string candidate = font.FontFamilyName;
                    // The suffix restarts at 1 for each font and climbs until a free name is
                    // found. A later font whose FontFamilyName differs from the shared display
                    // name simply gets its family name.
                    int suffix = 1;
                    while (assignedNames.Contains(candidate))
                    {
                        candidate = $"{font.FontFamilyName} ({suffix})";
                        suffix++;
                    }
                    assignedNames.Add(candidate);
                    font.FontDisplayName = candidate;
                }
                index++;
            }
        }
    }

    private void RaiseRecentFontsChanged()
    {
        // Shared by every path that changes recent state or display names.
        RecentFontsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// 将字体文件加载到系统中
    /// </summary>
    /// <param name="fontFilePath">字体文件的路径</param>
    public static System.Drawing.FontFamily? AddFontToSystem(string fontFilePath)
    {
        if (!string.IsNullOrEmpty(fontFilePath) && File.Exists(fontFilePath))
        {
            // Loads the file into a private GDI+ collection only to read the family name. It does
            // not install the font for other processes.
            PrivateFontCollection privateFonts = new();
            privateFonts.AddFontFile(fontFilePath);
            // Takes the first family in the file. For a multi-family file only that one is
            // reported.
            return privateFonts.Families[0];
        }
        return null;
    }

    /// <summary>
    /// 获取字体的文件路径
    /// 优先从默认字体列表中查找，否则从系统字体列表中查找
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    /// <returns>字体文件的完整路径，若未找到返回默认字体路径</returns>
    public string GetFontPathV2(string fontFamilyName)
    {
        // Looks in the bundled fonts first (exact, case-sensitive match), then in the system
        // dictionary. Example: "Foo" with no match returns "" from GetFontPath, so the first
        // default font's path is returned.
        var font = DefaultFontInfoList.FirstOrDefault(x => x.FontFamilyName == fontFamilyName);
        if (font == null)
        {
            // 如果没找到，就再找一遍系统的
            var path = GetFontPath(fontFamilyName);

            if (string.IsNullOrWhiteSpace(path))
            {
                // 如果系统都没找到，返回默认的
                path = DefaultFontInfoList[0].FontPath;
            }

            return path;
        }
        return font.FontPath!;
    }

    /// <summary>
    /// 判断是否为默认字体
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    /// <returns>如果是默认字体返回 true，否则返回 false</returns>
    public bool IsDefaultFont(string fontFamilyName)
    {
        // Uses exact, case-sensitive comparison, unlike the case-insensitive _fontInfoDic lookups.
        return DefaultFontInfoList.FirstOrDefault(x => x.FontFamilyName == fontFamilyName) != null;
    }

    /// <summary>
    /// 添加自定义字体
    /// 将字体文件路径保存到配置中，并关联字体管理器
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    /// <param name="fontPath">字体文件的完整路径</param>
    public void AddFont(string fontFamilyName, string fontPath)
    {
        // Registration with the grid happens before the default check, so default fonts are
        // registered again but never written to the store.
        FontManager.Instance.AddFont(fontFamilyName, fontPath);
        if (IsDefaultFont(fontFamilyName))
        {
            return;
        }
        // 使用SharePreference保存字体配置
        SharePreference.GetInstance(FontConfigSaveFilePath).SetValue(
            fontFamilyName, fontPath);
    }

    /// <summary>
    /// 移除自定义字体配置
    /// 从配置中删除字体文件路径记录
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    public void RemoveFont(string fontFamilyName)
    {
        // Only the stored entry is deleted. FontList, _fontInfoDic and FontManager are left as
        // they are.
        SharePreference.GetInstance(FontConfigSaveFilePath).RemoveValue(fontFamilyName);
    }

    /// <summary>
    /// 根据字体名称获取对应的字体文件路径
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    /// <returns>字体文件的完整路径，若未找到返回空字符串</returns>
    public string GetFontPath(string fontFamilyName)
    {
        // Blank names return "" before the lookup. The lookup is case-insensitive because
        // BuildSystemFontDicFromRegistry creates the dictionary with OrdinalIgnoreCase.
        if (string.IsNullOrWhiteSpace(fontFamilyName))
        {
            return "";
        }

        // Only registry-derived system fonts are in this dictionary, so default fonts always
        // return "" here.
        if (_fontInfoDic.TryGetValue(fontFamilyName, out var font))
        {
            return font.FontPath!;
        }
        return "";
    }

    #endregion

    #region 字体列表管理

    /// <summary>
    /// 获取所有系统字体列表
    /// 返回初始化时缓存的系统字体列表
    /// </summary>
    /// <returns>系统字体信息列表</returns>
    private List<TerminalFontInfo> GetAllSystemFont()
    {
        return _systemFontInfoList;
    }

    /// <summary>
    /// 获取所有自定义字体列表（当前返回空列表）
    /// 预留接口，可用于扩展自定义字体功能
    /// </summary>
    /// <returns>自定义字体信息列表</returns>
    private List<TerminalFontInfo> GetAllCustomFont()
    {
        return [];
    }

    /// <summary>
    /// 表示当前是否有字体刷新操作正在执行。
    /// </summary>
    public bool IsRefreshing
    {
        get => _isRefreshing;
        // Goes through SetField so bound UI is told when a refresh starts and ends.
        private set => SetField(ref _isRefreshing, value);
    }

    /// <summary>
    /// 刷新系统已安装字体列表，增量更新（减少删除、新增、路径更新）
    /// 适合在安装/卸载字体后调用，无需重启应用
    /// </summary>
    public async Task<bool> RefreshInstalledFonts()
    {
        // A second call made while one is still running returns false at once instead of starting
        // another scan.
        if (IsRefreshing)
        {
            return false;
        }

        IsRefreshing = true;
        try
        {
            // 在 UI 线程获取当前字体快照
            var systemFontSnapshot = new List<(string Name, string Path)>();
            var existingFontNames = new HashSet<string>();

            // The snapshot holds only FontType.System entries and a case-insensitive copy of the
            // current names. The steps below read these variables, so they rely on this delegate
            // having run by then.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                systemFontSnapshot = _systemFontInfoList
                    .Where(f => f.FontType == FontType.System)
                    .Select(f => (f.FontFamilyName, f.FontPath!))
                    .ToList();
                existingFontNames = new HashSet<string>(_fontInfoDic.Keys, StringComparer.OrdinalIgnoreCase);
            });

            // 后台获取注册表快照 + 计算 diff（不碰任何 UI 状态）
            var diff = (await TaskAsyncHelper.RunWithParamSync<RefreshDiff>((callback) =>
            {
                TaskAsyncHelper.Run<object>(() =>
                {
                    var registryFonts = GetInstalledFontPaths();
                    var refreshDiff = BuildRefreshDiff(systemFontSnapshot, existingFontNames, registryFonts);
                    callback(refreshDiff);
                    return null;
                });
            })) ?? RefreshDiff.Empty;


            // 回主线程应用增量更新
            bool hasChanges = false;
            // All changes to the shared lists and the observable collection happen inside this
            // dispatcher delegate.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                hasChanges = ApplyRefreshDiff(diff);
            });

            return hasChanges;
        }
        finally
        {
            // In finally so the guard is cleared even when a step throws; otherwise every later
            // refresh would return false.
            IsRefreshing = false;
        }
    }

    #endregion

    #region 最近使用字体管理

    /// <summary>
    /// 记录一个最近使用的字体
    /// 会将字体移到最近使用列表的最前面，并保持列表不超过最大数量（MaxRecentFontCount）
    /// </summary>
    /// <param name="fontFamilyName">要记录的字体家族名称</param>
    public void RecordRecentFont(string fontFamilyName)
    {
        // Example with [A,B,C,D,E]: recording "c" removes C case-insensitively and gives
        // [c,A,B,D,E]; recording F gives six items, and the loop drops E.
        if (string.IsNullOrWhiteSpace(fontFamilyName))
        {
            return;
        }

        _recentFontFamilyNames.RemoveAll(name =>
            string.Equals(name, fontFamilyName, StringComparison.OrdinalIgnoreCase));
        _recentFontFamilyNames.Insert(0, fontFamilyName);

        // 保证最近使用列表项数量不超过上限
        while (_recentFontFamilyNames.Count > MaxRecentFontCount)
        {
            _recentFontFamilyNames.RemoveAt(_recentFontFamilyNames.Count - 1);
        }

        // The list is saved before entries are re-marked, so listeners of RecentFontsChanged see
        // the stored state.
        SaveRecentFontFamilyNames();
        UpdateRecentFontsState();
    }

    /// <summary>
    /// 获取当前所有有效的字体家族名称列表
    /// 包括默认字体和安装在系统上的字体
    /// </summary>
    /// <returns>有效字体家族名称的枚举</returns>
    private IEnumerable<string> GetAllValidFontFamilyNames()
    {
        // 返回包括默认字体和注册表中所有字体的列表
        foreach (var font in DefaultFontInfoList)
        {
            // Lazy sequence: it is read when RemoveInvalidRecentFonts builds its HashSet, so it
            // reflects the dictionary after the refresh changes.
            yield return font.FontFamilyName!;
        }

        foreach (var path in _fontInfoDic.Keys)
        {
            yield return path;
        }
    }

    /// <summary>
    /// 移除最近使用列表中无效的（已卸载或不存在的）字体
    /// 当字体被卸载时会触发此逻辑，保证最近使用列表中只显示有效字体
    /// </summary>
    /// <param name="validFontFamilyNames">当前系统中有效的字体名称列表</param>
    public void RemoveInvalidRecentFonts(IEnumerable<string> validFontFamilyNames)
    {
        // Matching is case-insensitive, like RecordRecentFont. Saving and notification happen only
        // when at least one name was removed.
        var validSet = new HashSet<string>(validFontFamilyNames, StringComparer.OrdinalIgnoreCase);

        // 移除列表中不在有效字体集合中的项
        var removed = _recentFontFamilyNames.RemoveAll(name => !validSet.Contains(name));
        if (removed > 0)
        {
            SaveRecentFontFamilyNames();
            UpdateRecentFontsState();
        }
    }

    public void RestoreRecentFonts(List<string> fonts)
    {
        // A null list is ignored. Any other list replaces the recent names as given, with no
        // dedupe or cap.
        if (fonts == null)
        {
            return;
        }

        _recentFontFamilyNames.Clear();
        _recentFontFamilyNames.AddRange(fonts);
        // 字体列表修改完成后，刷新最近字体状态
        UpdateRecentFontsState();
        SaveRecentFontFamilyNames();
    }

    /// <summary>
    /// 从配置存储中加载最近使用的字体名称列表
    /// 会进行去重和数量限制
    /// </summary>
    /// <returns>最近使用的字体名称列表</returns>
    private List<string> LoadRecentFontFamilyNames()
    {
        // Reads the same store that holds custom font paths, under its own key. A missing or blank
        // value yields an empty list.
        var raw = SharePreference.GetInstance(FontConfigSaveFilePath).GetValue(RecentFontPreferenceKey);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return [];
        }

        var names = JsonConvert.DeserializeObject<List<string>>(raw) ?? [];
        // Distinct keeps the first occurrence of each name ignoring case, then Take keeps at most
        // MaxRecentFontCount, preserving most-recent-first order.
        return names
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(MaxRecentFontCount)
            .ToList();
    }

    /// <summary>
    /// 保存最近使用的字体名称列表到配置存储
    /// 会将字体名称列表序列化为JSON格式并保存
    /// </summary>
    private void SaveRecentFontFamilyNames()
    {
        var json = JsonConvert.SerializeObject(_recentFontFamilyNames);
        SharePreference.GetInstance(FontConfigSaveFilePath).SetValueSync(RecentFontPreferenceKey, json);
    }

    /// <summary>
    /// 更新所有字体的最近使用标记和排序值
    /// </summary>
    private void UpdateRecentFontsState()
    {
        // Makes sure the lookup below has a list to search if this runs while the field is still
        // null.
        _recentFontFamilyNames ??= [];

        // 遍历更新所有字体的最近使用状态
        foreach (var font in FontList)
        {
            // Example with recent list [B,A]: font A gets IsRecent true and RecentOrder 1, while
            // non-recent fonts get int.MaxValue so an ascending order places them last.
            var recentIndex = _recentFontFamilyNames.FindIndex(name =>
                string.Equals(name, font.FontFamilyName, StringComparison.OrdinalIgnoreCase));
            font.IsRecent = recentIndex >= 0;
            font.RecentOrder = recentIndex >= 0 ? recentIndex : int.MaxValue;
        }

        _fontListView?.Refresh();
        RaiseRecentFontsChanged();
    }

    /// <summary>
    /// 检查字体文件名是否为常规字体（非粗体）
    /// </summary>
    /// <param name="fontName">字体文件名</param>
    /// <returns>如果是常规字体返回 true，否则返回 false</returns>
    private static bool IsRegularVariant(string fontName)
    {
        // "Foo-Regular.ttf" matches because the hyphen and dot are word boundaries, but
        // "FooRegular.ttf" and "Foo_Regular.ttf" do not, since letters and underscores are word
        // characters.
        if (string.IsNullOrWhiteSpace(fontName))
            return false;
        
        // 检查是否包含 "Regular" 关键词（单词边界）
        return Regex.IsMatch(fontName, @"\bRegular\b", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// 根据注册表字体快照构建系统字体信息字典，处理同名异路径字体。
    /// </summary>
    private Dictionary<string, TerminalFontInfo> BuildSystemFontDicFromRegistry(
        Dictionary<string, string> registryFonts)
    {
        // 第一个字典：按字体家族名称索引（用于 Grid 控件）
        var fontDic = new Dictionary<string, TerminalFontInfo>(StringComparer.OrdinalIgnoreCase);
        // 第二个字典：按 FontFamily.Source 路径索引（用于 WPF 界面）
        var fontDicByPath = new Dictionary<string, TerminalFontInfo>(StringComparer.OrdinalIgnoreCase);

        // Registry entries are filtered by name before any font file is opened, so skipped entries
        // cost no file loading.
        foreach (var kvp in registryFonts)
        {
            // 预筛选：跳过系统/符号/打印/非常见字体
            if (ShouldSkipFont(kvp.Key))
            {
                continue;
            }

            var fontInfo = CreateTerminalFontInfo(kvp.Key, kvp.Value);
            if (fontInfo == null)
            {
                continue;
            }

            // Keys compare ignoring case, so families differing only in case share one entry.
            var key = fontInfo.FontFamilyName!;
            var pathKey = fontInfo.FontPath!;

            // 处理 Grid 字典（按字体家族名索引）
            if (fontDic.TryGetValue(key, out var existing))
            {
                // 同名字体：优先选取常规字体
                bool existingIsRegular = IsRegularVariant(Path.GetFileName(existing.FontPath) ?? string.Empty);
                bool newIsRegular = IsRegularVariant(Path.GetFileName(fontInfo.FontPath) ?? string.Empty);
                // The condition is true exactly when both files are regular or both are not; then
                // the first entry stays. A regular file replaces a non-regular one, and a
                // non-regular newcomer is dropped. Example: "Foo-Bold.ttf" then "Foo-Regular.ttf"
                // for family Foo keeps the regular file.
                if ((!existingIsRegular || newIsRegular) && (existingIsRegular || !newIsRegular))
                {
                    // 质量相同，保留原有
                }
                else if (!existingIsRegular && newIsRegular)
                {
                    fontDic[key] = fontInfo;
                    // 更新路径字典
                    if (fontInfo.FontFamily != null)
                    {
                        var newSource = fontInfo.FontFamily.Source;
                        if (!string.IsNullOrEmpty(newSource))
                        {
                            fontDicByPath[newSource] = fontInfo;
                        }
                    }
                }
                // 其他情况丢弃
            }
            else
            {
                // 普通路径校验逻辑
                if (fontInfo.FontFamily?.Source is { } key2
                    && !string.IsNullOrEmpty(key2)
                    && !string.Equals(key2, key, StringComparison.OrdinalIgnoreCase))
                {
                    if (fontDicByPath.TryGetValue(key2, out var otherFontInfoWithSamePath))
                    {
                        if (string.Equals(otherFontInfoWithSamePath.FontPath, fontInfo.FontPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // 双重索引：按路径存储
                        fontDicByPath[key2] = fontInfo;
                    }
                }
                fontDic[key] = fontInfo;
            }
        }

        // Only the name-keyed dictionary is returned; the Source-keyed one exists only to catch
        // repeats within this pass.
        return fontDic;
    }

    /// <summary>
    /// 从注册表快照构建系统字体信息字典（兼容旧调用）
    /// </summary>
    private Dictionary<string, TerminalFontInfo> GetSystemFontList()
    {
        // Also used by the constructor, so startup and refresh apply the same filtering and
        // duplicate rules.
        var registryFonts = GetInstalledFontPaths();
        return BuildSystemFontDicFromRegistry(registryFonts);
    }

    /// <summary>
    /// RemoveNames lists family names that are no longer installed, FontsToAdd holds newly built
    /// entries, and PathUpdates maps a family name to its new file path.
    /// </summary>
    private sealed record RefreshDiff(
        List<string> RemoveNames,
        List<TerminalFontInfo> FontsToAdd,
        Dictionary<string, string> PathUpdates)
    {
        public bool HasChanges => RemoveNames.Count > 0 || FontsToAdd.Count > 0 || PathUpdates.Count > 0;
        /// <summary>
        /// Shares one instance. Its path map uses the same case-insensitive comparer as the maps
        /// BuildRefreshDiff produces.
        /// </summary>
        public static RefreshDiff Empty { get; } = new(
            [], [], new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
    }


    /// <summary>
    /// 根据字体注册表条目决定是否跳过该字体。
    /// 跳过条件：符号/打印/系统字体、系列标记、或仅数字代码的名称。
    /// </summary>
    private static bool ShouldSkipFont(string registryFontName)
    {
        // The argument is a registry value name such as a font title with a format suffix, not a
        // family name.
        if (string.IsNullOrWhiteSpace(registryFontName))
        {
            return true;
        }

        var name = registryFontName.ToLowerInvariant();

        // 跳过符号/特殊字体
        string[] skipPatterns = new[]
        {
            "marlett", "webdings", "wingdings", "symbol",
            "mt extra", "ms reference"
        };
        // Substring match on the lowercased name, so "Wingdings 2" or any name containing "symbol"
        // is skipped.
        if (skipPatterns.Any(p => name.Contains(p)))
        {
            return true;
        }

        // 跳过系列标记（字族 + 样式编号组合）
        if (System.Text.RegularExpressions.Regex.IsMatch(
            registryFontName, @"\b\d+[,\s]+\d+[,\s]+\d+\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            return true;
        }

        // 纯数字字体名（乱码标记）
        if (System.Text.RegularExpressions.Regex.IsMatch(
            registryFontName, @"^[\d\s\-_\(\)]+$"))
        {
            return true;
        }

        // 含有 "All res" 或 "(All res)" 的打印字体
        if (name.Contains("all res") || name.Contains("(all res)"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 获取系统中已安装字体的注册表快照（注册表字体名称 → 字体文件路径）
    /// </summary>
    private Dictionary<string, string> GetInstalledFontPaths()
    {
        // Keyed by trimmed registry value name, ignoring case. The current-user pass runs second,
        // so its entry replaces a machine entry of the same name.
        var fonts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        void CollectFonts(RegistryKey? key, string defaultDirectory)
        {
            if (key == null)
            {
                return;
            }

            foreach (var valueName in key.GetValueNames())
            {
                var fileName = key.GetValue(valueName)?.ToString();
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    continue;
                }

                var resolvedPath = fileName;
                // Registry values often hold a bare file name, which is resolved against the
                // directory that belongs to the key being read.
                if (!Path.IsPathRooted(resolvedPath))
                {
                    resolvedPath = Path.Combine(defaultDirectory, fileName);
                }

                // A missing file is looked for in the system fonts folder, then the per-user fonts
                // folder, and the entry is logged and dropped only if all three fail.
                if (!File.Exists(resolvedPath))
                {
                    var systemFilePath = Path.Combine(SystemFontsDirectory, fileName);
                    if (File.Exists(systemFilePath))
                    {
                        resolvedPath = systemFilePath;
                    }
                    else
                    {
                        var userFilePath = Path.Combine(UserFontsDirectory, fileName);
                        if (File.Exists(userFilePath))
                        {
                            resolvedPath = userFilePath;
                        }
                        else
                        {
                            NLogHelper.LogDebug($"Font file not found for {valueName}: {fileName}", nameof(GetInstalledFontPaths));
                            continue;
                        }
                    }
                }

                var displayName = valueName.Trim();
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    fonts[displayName] = resolvedPath;
                }
            }
        }
        // OpenSubKey returns null when the key is absent, which CollectFonts treats as no fonts.
        CollectFonts(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"), SystemFontsDirectory);
        CollectFonts(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"), UserFontsDirectory);
        return fonts;
    }

    /// <summary>
    /// 根据注册表字体名称和文件路径创建 TerminalFontInfo 对象。
    /// </summary>
    private TerminalFontInfo? CreateTerminalFontInfo(string registryFontName, string fontPath)
    {
        // 创建PrivateFontCollection以获取字体的家族名称
        string fontFamilyName;
        try
        {
            // The GDI+ family name, not the registry title, becomes the key used everywhere else,
            // so several registry entries can map to one family.
            PrivateFontCollection fontCollection = new();
            fontCollection.AddFontFile(fontPath);
            // A file that loads but reports no families is logged and skipped rather than treated
            // as an error.
            if (fontCollection.Families.Length > 0)
            {
                fontFamilyName = fontCollection.Families[0].Name;
            }
            else
            {
                NLogHelper.LogInfo($"PrivateFontCollection failed to load {fontPath}", nameof(CreateTerminalFontInfo));
                return null;
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"Failed to create FontFamily for {registryFontName}: {ex.Message}", null, nameof(CreateTerminalFontInfo));
            return null;
        }

        FontFamily fontFamily;
        string fontFamilyNameFinal = fontFamilyName;
        try
        {
            // fontPath is always rooted here because GetInstalledFontPaths combines relative names
            // with an absolute folder, so UriKind.Absolute accepts it.
            fontFamily = new FontFamily(new Uri(fontPath, UriKind.Absolute), "./#" + fontFamilyNameFinal);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"Failed to create FontFamily with FontPath and FontFamilyName for {registryFontName}: {ex.Message}", null, nameof(CreateTerminalFontInfo));
            return null;
        }

        // FontType.System is what RefreshInstalledFonts filters on when it takes its snapshot.
        return new TerminalFontInfo
        {
            FontDisplayName = string.Empty,  // 由 RefreshAllFontDisplayNames() 统一计算，避免重复
            FontFamilyName = fontFamilyNameFinal,
            FontPath = fontPath,
            IsLocalAdd = false,
            FontFamily = fontFamily,
            FontType = FontType.System
        };
    }

    /// <summary>
    /// 对比快照与最新注册表，构造增量更新计划
    /// </summary>
    private RefreshDiff BuildRefreshDiff(
        List<(string Name, string Path)> systemFontsSnapshot,
        HashSet<string> existingFontNames,
        Dictionary<string, string> registryFonts)
    {
        // Rebuilds the full filtered dictionary with the same rules as startup, so the diff
        // compares like with like.
        var newSystemFontDic = BuildSystemFontDicFromRegistry(registryFonts);

        // Example: snapshot {Arial: C:\Windows\Fonts\arial.ttf}, registry now has Arial only in
        // the user folder plus a new Foo; result: no removals, PathUpdates {Arial: user path},
        // FontsToAdd [Foo].
        var removeNames = systemFontsSnapshot
            .Where(f => !newSystemFontDic.ContainsKey(f.Name))
            .Select(f => f.Name)
            .ToList();

        var pathUpdates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, oldPath) in systemFontsSnapshot)
        {
            if (newSystemFontDic.TryGetValue(name, out var newInfo) 
                && !string.Equals(oldPath, newInfo.FontPath, StringComparison.OrdinalIgnoreCase))
            {
                pathUpdates[name] = newInfo.FontPath!;
            }
        }

        // Compared with all names known at snapshot time, so a name already present is never
        // queued for adding.
        var fontsToAdd = newSystemFontDic.Values
            .Where(f => !existingFontNames.Contains(f.FontFamilyName!))
            .ToList();

        return new RefreshDiff(removeNames, fontsToAdd, pathUpdates);
    }

    /// <summary>
    /// 在 UI 线程应用增量更新
    /// </summary>
    private bool ApplyRefreshDiff(RefreshDiff diff)
    {
        bool hasChanges = false;

        // 删除已卸载的
        foreach (var familyName in diff.RemoveNames)
        {
            // Removal works through the current dictionary, so a name already gone since the
            // snapshot is skipped. All four stores are updated together.
            if (_fontInfoDic.TryGetValue(familyName, out var oldFont))
            {
                _fontInfoDic.Remove(familyName);
                _systemFontInfoList.Remove(oldFont);
                FontList.Remove(oldFont);
                FontManager.Instance.RemoveFont(oldFont.FontFamilyName!);
                hasChanges = true;
            }
        }

        // 更新已存在字体的路径
        foreach (var (familyName, newPath) in diff.PathUpdates)
        {
            // The path is compared again because the entry may have changed since the snapshot was
            // taken.
            if (_fontInfoDic.TryGetValue(familyName, out var existing) 
                && !string.Equals(existing.FontPath, newPath, StringComparison.OrdinalIgnoreCase))
            {
                existing.FontPath = newPath;
                hasChanges = true;
            }
        }

        // 新增字体
        foreach (var newFont in diff.FontsToAdd)
        {
            string familyName = newFont.FontFamilyName!;
            // This is reached only when the name was added after the snapshot. The same
            // regular-versus-non-regular rule decides whether to keep or replace it.
            if (_fontInfoDic.ContainsKey(familyName))
            {
                var existingFont = _fontInfoDic[familyName];
                bool existingIsRegular = IsRegularVariant(existingFont.FontFamilyName!);
                bool newIsRegular = IsRegularVariant(newFont.FontFamilyName!);
                if ((!existingIsRegular || newIsRegular) && (existingIsRegular || !newIsRegular))
                {
                    continue;
                }
                if (!existingIsRegular && newIsRegular)
                {
                    _fontInfoDic[familyName] = newFont;
                    _systemFontInfoList.Remove(existingFont);
                    _systemFontInfoList.Add(newFont);
                    FontList.Remove(existingFont);
                    FontList.Add(newFont);
                    FontManager.Instance.RemoveFont(existingFont.FontFamilyName!);
                    FontManager.Instance.AddFont(newFont.FontFamilyName!, newFont.FontPath!);
                    hasChanges = true;
                }
                continue;
            }

            // Newly added fonts are appended at the end of FontList; the view's sort places them.
            _fontInfoDic[familyName] = newFont;
            _systemFontInfoList.Add(newFont);
            FontList.Add(newFont);
            FontManager.Instance.AddFont(newFont.FontFamilyName!, newFont.FontPath!);
            hasChanges = true;
        }

        if (hasChanges)
        {
            // Only the backing list is re-sorted; FontList order is left to the view.
            _systemFontInfoList.Sort((x, y) => 
                string.Compare(x.FontFamilyName, y.FontFamilyName, StringComparison.OrdinalIgnoreCase));

            // 新增字体会引入新的 FontDisplayName 或 FontDisplayName 变化，需重新计算
            RefreshAllFontDisplayNames();
            _fontListView?.Refresh();

            // 卸载字体后可能使部分最近字体失效，清理无效项并刷新
            RemoveInvalidRecentFonts(GetAllValidFontFamilyNames());
            // Raised even if RemoveInvalidRecentFonts already raised it, so listeners may be
            // notified twice.
            RaiseRecentFontsChanged();
        }

        return hasChanges;
    }

    /// <summary>
    /// 从注册表中获取指定字体名称的字体文件路径
    /// </summary>
    /// <param name="fontFamilyName">字体家族名称</param>
    /// <returns>字体文件的完整路径，若未找到返回空字符串</returns>
    public static string GetFontFilePathFromRegistry(string fontFamilyName)
    {
        // Reads only the machine-wide key. The first value name containing the given text,
        // case-sensitive, wins: "Arial" can match an "Arial Black" entry if that is enumerated
        // first.
        try
        {
            // 打开注册表中的字体项
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"))
            {
                if (key != null)
                {
                    // 遍历所有字体项
                    foreach (var valueName in key.GetValueNames())
                    {
                        if (valueName.Contains(fontFamilyName))
                        {
                            // 获取字体文件路径
                            var filePath = key.GetValue(valueName)?.ToString();
                            if (filePath != null)
                            {
                                // 返回字体文件的完整路径
                                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), filePath);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Registry errors are logged and the method falls through to return an empty string.
            NLogHelper.LogError("获取字体文件路径失败:", ex, nameof(GetFontFilePathFromRegistry));
        }

        return string.Empty;
    }

    #endregion

    #region INotifyPropertyChanged 实现

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returns false and raises nothing when the value is unchanged, so repeated assignments
        // such as IsRefreshing = false cause no notification.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion
}
