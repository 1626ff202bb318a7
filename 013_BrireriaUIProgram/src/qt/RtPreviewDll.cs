/*
 * Exposes the native preview library apppreviewcore.dll to managed code as static calls, and first
 * arranges for Windows to find that library and its dependencies. P/Invoke loads a DllImport
 * library on its first call, so SetPreviewDllDirectory only affects apppreviewcore.dll if it runs
 * before any call into it. The first time it runs, it switches the process to default-directories
 * search mode and then registers directories; if that switch fails it falls back to a single
 * SetDllDirectory path, and the mode and registered paths live in static fields under one lock.
 * InitPreview starts the core, CreateWindow returns the pointer that window, canvas and preview
 * calls take as id, and Exec runs the blocking event loop that Quit ends. Strings cross as UTF-8
 * or ANSI buffers in unmanaged memory freed after each native call, and three delegate kinds are
 * kept in static fields so they stay reachable while native code holds them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent; 
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Program.qt
{
    /// <summary>
    /// Static P/Invoke facade over apppreviewcore.dll, plus the kernel32 calls that decide where
    /// Windows looks for it. Most public wrappers reject a zero window pointer or a null callback
    /// before the native entry point is reached, and turn .NET strings into unmanaged buffers that
    /// they free once the call returns.
    /// </summary>
    public class RtPreviewDll
    {
        /// <summary>
        /// 设置预览库路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool SetPreviewDllDirectory(string path)
        {
            // Returns false when the path is empty, invalid or not an existing directory, or when
            // the Windows call fails. Returns true when the directory is newly registered or was
            // already registered earlier.
            return AddPreviewDirectoryToDllSearchPath(path);
        }


        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read the Windows error code right
        /// after a failing call, as the configuration method below does.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(uint DirectoryFlags);
        /// <summary>
        /// CharSet.Unicode binds the wide-character SetDllDirectoryW. It holds only one extra
        /// directory, so each call replaces the previous one.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// Returns a cookie for the added directory, or IntPtr.Zero on failure. In that case the
        /// error code is read through SetLastError.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr AddDllDirectory(string NewDirectory);

        /// <summary>
        /// The state only moves forward, from Uninitialized to either Modern or Legacy, and no
        /// shown code moves it back. Every later call therefore follows whichever path the first
        /// successful configuration picked.
        /// </summary>
        private enum DllDirectoryMode
        {
            /// <summary>
            /// Set until the first call with a valid, existing directory reaches the locked
            /// section.
            /// </summary>
            Uninitialized,  // 尚未配置任何运行时
            /// <summary>
            /// Reached after SetDefaultDllDirectories succeeded; each directory is then added with
            /// AddDllDirectory.
            /// </summary>
            Modern,         // 使用 SetDefaultDllDirectories 模式
            /// <summary>
            /// Reached when SetDefaultDllDirectories failed; from then on only _legacyDllDirectory
            /// is accepted.
            /// </summary>
            Legacy          // 已切换到兼容模式（SetDllDirectory）
        }

        /// <summary>
        /// Serialises every read and write of the mode, the directory list, the cookie list and the
        /// legacy directory. This stops two threads from both running the first-time setup.
        /// </summary>
        private static readonly object _dllSearchPathLock = new object();
        /// <summary>
        /// Written only inside the lock; see DllDirectoryMode for the allowed transitions.
        /// </summary>
        private static DllDirectoryMode _dllDirectoryMode = DllDirectoryMode.Uninitialized;
        /// <summary>
        /// Normalised full paths already passed to AddDllDirectory, compared without regard to
        /// case. Repeat registrations return true without calling Windows again.
        /// </summary>
        private static readonly List<string> _dllSearchDirectories = new List<string>();
        /// <summary>
        /// Cookies returned by AddDllDirectory, appended together with _dllSearchDirectories, so
        /// entry i of each list belongs to the same directory.
        /// </summary>
        private static readonly List<IntPtr> _dllDirectoryCookies = new List<IntPtr>();
        /// <summary>
        /// Set once, when the process falls back to Legacy mode; later calls with a different
        /// directory are refused.
        /// </summary>
        private static string _legacyDllDirectory;

        /// <summary>
        /// Windows flag for SetDefaultDllDirectories. With it, dependent DLLs are searched in the
        /// application directory, System32 and any directory added by AddDllDirectory.
        /// </summary>
        private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        /// <summary>
        /// Logical size as floats and pixel size as ints. Being a readonly record struct, it is
        /// copied by value and compares by its four fields.
        /// </summary>
        public readonly record struct RenderSizeInfo(float LogicalWidth, float LogicalHeight, int PixelWidth, int PixelHeight);

        /// <summary>
        /// Turns non-positive sizes into usable ones. Example: width 0, height 99.5, pixelWidth 0,
        /// pixelHeight 0 gives logical 1 × 99.5 and pixels 1 × 100. A NaN width fails the &gt; 0
        /// test, so it also becomes 1.
        /// </summary>
        public static RenderSizeInfo NormalizeRenderSize(float width, float height, int pixelWidth, int pixelHeight)
        {
            var logicalWidth = width > 0 ? width : 1f;
            var logicalHeight = height > 0 ? height : 1f;
            // A missing pixel size is derived by rounding the logical size up, with a floor of 1.
            // For example, logical 0.3 gives 1 pixel and logical 1920.2 gives 1921.
            var normalizedPixelWidth = pixelWidth > 0 ? pixelWidth : Math.Max(1, (int)Math.Ceiling(logicalWidth));
            var normalizedPixelHeight = pixelHeight > 0 ? pixelHeight : Math.Max(1, (int)Math.Ceiling(logicalHeight));

            return new RenderSizeInfo(logicalWidth, logicalHeight, normalizedPixelWidth, normalizedPixelHeight);
        }

        /// <summary>
        /// Returns an absolute path without a trailing separator, or an empty string when there is
        /// nothing usable. Example: " C:\lib\ " becomes "C:\lib", so it matches a later "C:\lib" in
        /// the duplicate check. A root such as "C:\" keeps its separator. Relative paths resolve
        /// against the process's current directory.
        /// </summary>
        private static string NormalizeDllSearchDirectory(string path)
        {
            // Null and whitespace-only input both become empty here, so the caller only has to
            // test for an empty result.
            var normalizedPath = path?.Trim() ?? string.Empty;
            if (normalizedPath.Length == 0)
            {
                return string.Empty;
            }

            try
            {
                // GetFullPath throws on malformed input such as illegal characters. That case is
                // logged and reported as empty, never rethrown.
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(normalizedPath));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Program, $"NormalizeDllSearchDirectory failed for {normalizedPath}: {ex.Message}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 添加预览目录到 DLL 搜索路径（.NET Core 兼容）
        /// </summary>
        private static bool AddPreviewDirectoryToDllSearchPath(string libPath)
        {
            // An empty result covers a null, blank or malformed argument. All of them are refused
            // before the lock is taken.
            string normalizedDirectory = NormalizeDllSearchDirectory(libPath);
            if (string.IsNullOrEmpty(normalizedDirectory))
            {
                NLogHelper.LogWarn(LogModuleType.Program, "AddDllDirectory skipped: preview path is empty");
                return false;
            }

            // Only existing directories are accepted. This check runs outside the lock, so the
            // directory could still change before the Windows call.
            if (!Directory.Exists(normalizedDirectory))
            {
                NLogHelper.LogWarn(LogModuleType.Program, $"AddDllDirectory skipped: preview path is not a directory: {normalizedDirectory}");
                return false;
            }

            // 关键区段：保证整个 DLL 目录配置期间是串行的
            lock (_dllSearchPathLock)
            {
                // In Legacy mode only the single directory chosen at fallback is accepted, and
                // calling it again re-applies the same SetDllDirectory path.
                if (_dllDirectoryMode == DllDirectoryMode.Legacy)
                {
                    // 一旦切换到 Legacy 模式，就不再允许调用 AddDllDirectory
                    if (!string.Equals(_legacyDllDirectory, normalizedDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        NLogHelper.LogWarn(LogModuleType.Program, $"DLL 兼容模式已固定为 {_legacyDllDirectory}，忽略新的目录 {normalizedDirectory}");
                        return false;
                    }

                    // SetDllDirectory replaces rather than appends, so reapplying the same path
                    // has no other effect.
                    if (SetDllDirectory(normalizedDirectory))
                    {
                        NLogHelper.LogInfo(LogModuleType.Program, $"已配置兼容 DLL 搜索目录: {normalizedDirectory}");
                        return true;
                    }

                    // The error code is read immediately after the failed call, before logging can
                    // run other Windows calls that overwrite it.
                    int errorCode = Marshal.GetLastWin32Error();
                    NLogHelper.LogError(LogModuleType.Program, $"SetDllDirectory 失败: {normalizedDirectory}, 错误码: {errorCode}", new Win32Exception(errorCode));
                    return false;
                }

                // Only the first call reaches this block. It decides once whether the whole
                // process uses the modern or the legacy search model.
                if (_dllDirectoryMode == DllDirectoryMode.Uninitialized)
                {
                    // 第一次调用 -> 必须先 SetDefaultDllDirectories
                    if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS))
                    {
                        int err0 = Marshal.GetLastWin32Error();
                        NLogHelper.LogWarn(LogModuleType.Program, $"SetDefaultDllDirectories 失败，切换到兼容模式: {err0}");
                        // The mode and directory are stored before SetDllDirectory's result is
                        // known. So even if that call fails, later calls stay in Legacy mode and
                        // accept only this directory.
                        _dllDirectoryMode = DllDirectoryMode.Legacy;
                        _legacyDllDirectory = normalizedDirectory;
                        if (SetDllDirectory(normalizedDirectory))
                        {
                            NLogHelper.LogInfo(LogModuleType.Program, $"已配置兼容 DLL 搜索目录: {normalizedDirectory}");
                            return true;
                        }

                        int legacyErrorCode = Marshal.GetLastWin32Error();
                        NLogHelper.LogError(LogModuleType.Program, $"SetDllDirectory 失败: {normalizedDirectory}, 错误码: {legacyErrorCode}", new Win32Exception(legacyErrorCode));
                        return false;
                    }

                    // Once Modern is set, later calls skip this block and go straight to the
                    // duplicate check.
                    _dllDirectoryMode = DllDirectoryMode.Modern;
                    NLogHelper.LogInfo(LogModuleType.Program, "已配置默认 DLL 搜索模式: DEFAULT_DIRS");
                }

                // Trace: first call with "D:\a\" becomes "D:\a", switches to Modern, is added and
                // returns true. A second call with "d:\A" matches here and returns true without
                // another AddDllDirectory.
                if (_dllSearchDirectories.Any(path => string.Equals(path, normalizedDirectory, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }

                // On success the directory joins the search list for loads that use the
                // default-directories flag set above.
                IntPtr cookie = AddDllDirectory(normalizedDirectory);
                // A zero cookie means Windows refused the directory. Nothing is recorded, so a
                // later call for the same path tries again.
                if (cookie == IntPtr.Zero)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    NLogHelper.LogError(LogModuleType.Program, $"AddDllDirectory failed for {normalizedDirectory}: {errorCode}", new Win32Exception(errorCode));
                    return false;
                }

                // The directory and its cookie are recorded only after success, which keeps the
                // two lists aligned.
                _dllSearchDirectories.Add(normalizedDirectory);
                _dllDirectoryCookies.Add(cookie);
                NLogHelper.LogInfo(LogModuleType.Program, $"Added DLL search directory: {normalizedDirectory}");
                return true;
            }
        }

        // ====================== 预览核心初始化 ======================

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int initPreview(ModuleHandle intPtr, IntPtr han);

        /// <summary>
        /// The parameter is a raw pointer, so CharSet does not apply. SetRunningPath passes a UTF-8
        /// buffer from StringToGlobalUtf8.
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setRunningPath", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setRunningPathInternal(IntPtr path);

        /// <summary>
        /// 初始化预览核心，成功后设置日志目录
        /// </summary>
        public static bool InitPreview(ModuleHandle handle, IntPtr han, string logPath)
        {
            // A native result of 0 counts as success. The three catch blocks rethrow the same
            // exception type with a clearer message and keep the original as the inner exception;
            // any other exception passes through unchanged.
            try
            {
                // This is the first call into apppreviewcore.dll in this method, so loading the
                // library and its dependencies can fail here with the exceptions caught below.
                int result = initPreview(handle, han);
                if (result == 0 && !string.IsNullOrEmpty(logPath))
                {
                    // The log directory is applied only after the core initialised, and is skipped
                    // when logPath is null or empty.
                    SetLogPath(logPath);
                }
                return result == 0;
            }
            catch (DllNotFoundException ex)
            {
                // DLL 或其依赖缺失
                throw new DllNotFoundException($"无法加载 apppreviewcore.dll 或其依赖: {ex.Message}", ex);
            }
            catch (AccessViolationException ex)
            {
                // 通常是 DLL 依赖缺失导致 CLR 无法正常加载
                throw new AccessViolationException($"initPreview 访问冲突，可能是 DLL 依赖缺失或版本不匹配: {ex.Message}", ex);
            }
            catch (BadImageFormatException ex)
            {
                // 位数不匹配
                throw new BadImageFormatException($"apppreviewcore.dll 格式错误，可能是架构不匹配: {ex.Message}", ex);
            }
        }

        // ====================== 窗口管理 ======================

        /// <summary>
        /// 创建预览窗口
        /// </summary>
        /// <param name="width">窗口宽度</param>
        /// <param name="height">窗口高度</param>
        /// <param name="pixelWidth">像素宽度</param>
        /// <param name="pixelHeight">像素高度</param>
        /// <param name="mode">显示模式</param>
        /// <returns>窗口指针</returns>
        public static IntPtr CreateWindow(float width, float height, int pixelWidth, int pixelHeight, int mode)
        {
            // Sizes are normalised before crossing to native code. Example: (0, 0, 0, 0) becomes a
            // 1 × 1 logical and 1 × 1 pixel window instead of a zero-sized request.
            var renderSize = NormalizeRenderSize(width, height, pixelWidth, pixelHeight);
            return CreateWindowInternal(renderSize.LogicalWidth, renderSize.LogicalHeight, renderSize.PixelWidth, renderSize.PixelHeight, mode);
        }

        /// <summary>
        /// Returns the native int result. The wrapper SetWindowX returns -1 without calling this
        /// when the id is zero.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setWindowX(IntPtr id, float x);
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setWindowY(IntPtr id, float y);

        /// <summary>
        /// Without a MarshalAs attribute, the bool return is marshalled as a 4-byte Windows BOOL,
        /// where nonzero means true.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool setWindowWidth(IntPtr id, float w);
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool setWindowHeight(IntPtr id, float h);

        /// <summary>
        /// attachWindow
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>成功 true</returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool attachWindow(IntPtr id);

        /// <summary>
        /// 设置窗口缩放比例
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>成功 true</returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool setWindowScale(IntPtr id, int h);


        /// <summary>
        /// The returned pointer is the window id taken by the window, canvas and preview wrappers,
        /// which all test it against IntPtr.Zero.
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "createWindow", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateWindowInternal(float width, float height, int pixelWidth, int pixelHeight, int mode);

        /// <summary>
        /// 销毁预览窗口
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>释放结果（0=成功）</returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "destroyWindow", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DestroyWindowInternal(IntPtr id);

        /// <summary>
        /// 从父窗口中脱离预览窗口
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>脱离结果（0=成功）</returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "detachWindow", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DetachWindowInternal(IntPtr id);

        // ====================== 预览控制 ======================

        /// <summary>
        /// 停止预览（暂停渲染和播放）
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>结果（0=成功）</returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "pausePreview", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int PausePreviewInternal(IntPtr id);

        /// <summary>
        /// 恢复预览（继续渲染和播放）
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <returns>结果（0=成功）</returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "resumePreview", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ResumePreviewInternal(IntPtr id);

        // ====================== 回调设置 ======================

        /// <summary>
        /// 回调函数委托类型
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallBackFunction(IntPtr ptr);

        /// <summary>
        /// 设置组件选中回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setOnWidgetSelected", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOnWidgetSelectedInternal(CallBackFunction funOnWidgetSelected);

        /// <summary>
        /// 设置组件矩形变化回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setOnRectChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOnRectChangedInternal(CallBackFunction funOnWidgetSelected);

        /// <summary>
        /// 设置画布宽度
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="w">宽度</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool setCanvasWidth(IntPtr id, float w);
        /// <summary>
        /// 设置画布高度
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="h">高度</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool setCanvasHeight(IntPtr id, float h);

        /// <summary>
        /// 设置组件双击回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setOnWidgetDoubleClicked", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOnWidgetDoubleClickedInternal(CallBackFunction funOnWidgetSelected);

        // ====================== 核心事件控制（预览库线程） ======================

        /// <summary>
        /// 展示/隐藏 LOGO
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int showLogo(IntPtr id, bool show);
        /// <summary>
        /// 启动预览库核心 Event Loop（调用线程将阻塞）
        /// 建议在子线程执行
        /// </summary>
        /// <returns>exec（0=成功）</returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "exec", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ExecInternal();

        /// <summary>
        /// 退出预览库核心 Event Loop
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "quit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int QuitInternal();
        /// <summary>
        /// 启动预览核心事件循环（阻塞直到事件循环停止若此循环不启动将无法进行渲染）
        /// </summary>
        /// <returns></returns>
        public static int Exec() => ExecInternal();

        /// <summary>
        /// 设置预览库运行目录
        /// </summary>
        public static bool SetRunningPath(string path)
        {
            // Always returns true when no exception is thrown, because the native function returns
            // nothing. A null path becomes IntPtr.Zero, which is passed on as is; FreeHGlobal does
            // nothing for zero.
            var ptr = StringToGlobalUtf8(path);
            try
            {
                setRunningPathInternal(ptr);
                return true;
            }
            finally
            {
                // The finally block frees the UTF-8 buffer even if the native call throws, so the
                // buffer must not be kept by the native side after it returns.
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// 更新预览界面错误提示
        /// </summary>
        public static int UpdateErrorString(string errorString)
        {
            // The message crosses as a NUL-terminated UTF-8 buffer. A null message is sent as a
            // zero pointer.
            var ptr = StringToGlobalUtf8(errorString);
            var result = UpdateErrorStringInternal(ptr);
            // Freed as soon as the native call returns; the native result is passed back
            // unchanged.
            Marshal.FreeHGlobal(ptr);
            return result;
        }

        /// <summary>
        /// -1 marks a zero window pointer that never reached the native call. Any other value comes
        /// from the native library.
        /// </summary>
        public static int SetWindowX(IntPtr id, float x)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return setWindowX(id, x);
        }

        /// <summary>
        /// Same guard as SetWindowX: a zero id returns -1 without calling native code.
        /// </summary>
        public static int SetWindowY(IntPtr id, float y)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return setWindowY(id, y);
        }

        /// <summary>
        /// Returns false for a zero id, which looks the same as a native failure reported through
        /// the marshalled BOOL.
        /// </summary>
        public static bool SetWindowWidth(IntPtr id, float width)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return setWindowWidth(id, width);
        }

        /// <summary>
        /// Same zero-id guard as SetWindowWidth.
        /// </summary>
        public static bool SetWindowHeight(IntPtr id, float height)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return setWindowHeight(id, height);
        }

        /// <summary>
        /// 设置窗口背景色
        /// </summary>
        public static int SetWindowBackColor(IntPtr id, string color)
        {
            // StringToHGlobalAnsi encodes with the system ANSI code page, not UTF-8 as the other
            // string wrappers do. This wrapper has no zero-id guard and passes the id straight
            // through.
            var ptr = Marshal.StringToHGlobalAnsi(color);
            var result = SetWindowBackColorInternal(id, ptr);
            Marshal.FreeHGlobal(ptr);
            return result;
        }

        /// <summary>
        /// Returns false for a zero id without calling native attachWindow.
        /// </summary>
        public static bool AttachWindow(IntPtr id)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return attachWindow(id);
        }

        /// <summary>
        /// The value goes through unchanged as the native int parameter. The parameter name
        /// suggests a percentage, but no range is checked here.
        /// </summary>
        public static bool SetWindowScale(IntPtr id, int percent)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return setWindowScale(id, percent);
        }

        /// <summary>
        /// Returns -1 for a zero id; otherwise the native result, where 0 means success per the
        /// import's comment.
        /// </summary>
        public static int DestroyWindow(IntPtr id)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return DestroyWindowInternal(id);
        }

        /// <summary>
        /// Same guard and result convention as DestroyWindow.
        /// </summary>
        public static int DetachWindow(IntPtr id)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return DetachWindowInternal(id);
        }

        /// <summary>
        /// Same zero-id guard as the other window wrappers; 0 from native means success.
        /// </summary>
        public static int PausePreview(IntPtr id)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return PausePreviewInternal(id);
        }

        /// <summary>
        /// Pairs with PausePreview; a zero id returns -1 without a native call.
        /// </summary>
        public static int ResumePreview(IntPtr id)
        {
            if (id == IntPtr.Zero)
            {
                return -1;
            }
            return ResumePreviewInternal(id);
        }

        /// <summary>
        /// A null callback is ignored, so whatever callback was registered before stays in place on
        /// the native side.
        /// </summary>
        public static void SetOnWidgetSelected(CallBackFunction callback)
        {
            if (callback == null)
            {
                return;
            }
            SetOnWidgetSelectedInternal(callback);
        }

        /// <summary>
        /// Same null-skip rule as SetOnWidgetSelected.
        /// </summary>
        public static void SetOnRectChanged(CallBackFunction callback)
        {
            if (callback == null)
            {
                return;
            }
            SetOnRectChangedInternal(callback);
        }

        /// <summary>
        /// Same null-skip rule; a null argument cannot clear an existing registration.
        /// </summary>
        public static void SetOnWidgetDoubleClicked(CallBackFunction callback)
        {
            if (callback == null)
            {
                return;
            }
            SetOnWidgetDoubleClickedInternal(callback);
        }

        /// <summary>
        /// Returns false for a zero id; otherwise the native BOOL result.
        /// </summary>
        public static bool SetCanvasWidth(IntPtr id, float width)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return setCanvasWidth(id, width);
        }

        /// <summary>
        /// Same guard as SetCanvasWidth.
        /// </summary>
        public static bool SetCanvasHeight(IntPtr id, float height)
        {
            if (id == IntPtr.Zero)
            {
                return false;
            }
            return setCanvasHeight(id, height);
        }

        /// <summary>
        /// 退出预览核心事件循环（将最终结束）
        /// </summary>
        /// <returns></returns>
        public static int Quit()
        {
            // Ends the loop that Exec runs, per the import's comment, which also lets the thread
            // blocked in Exec return.
            return QuitInternal();
        }
        // ====================== 选中 / 双击 / 退出监听 ======================

        /// <summary>
        /// 设置按键按下事件回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setOnKeyChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOnKeyChangedInternal(CallBackFunction funSetOnKeyChanged);

        /// <summary>
        /// 设置鼠标滚轮事件回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setMouseWheelCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetMouseWheelCallbackInternal(CallBackFunction onMouseWheelCallback);

        /// <summary>
        /// FPS 更新事件回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setFpsCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetFpsCallbackInternal(CallBackFunction fpsChanged);

        /// <summary>
        /// 安全设置预览 FPS 回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetFpsCallback(CallBackFunction callback)
        {
            // Null is skipped rather than forwarded, leaving any earlier FPS callback registered.
            if (callback == null)
            {
                return;
            }

            SetFpsCallbackInternal(callback);
        }

        /// <summary>
        /// 设置拖放回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setDropCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetDropCallbackInternal(CallBackFunction onDropCallback);

        /// <summary>
        /// 暂停预览（可带强制标识）
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="state">是否强制暂停</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "pausePreviewForce", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int PausePreviewForceInternal(IntPtr id, bool state);

        /// <summary>
        /// 设置容器中组件的最大数量
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setContainerMaxWidget", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetContainerMaxWidgetInternal(int counts);

        /// <summary>
        /// 设置设备型号
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setDeviceModel", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetDeviceModelInternal(IntPtr model);

        /// <summary>
        /// 安全设置按键回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetOnKeyChanged(CallBackFunction callback)
        {
            // Same null-skip rule as the other callback setters.
            if (callback == null)
                return;

            SetOnKeyChangedInternal(callback);
        }

        /// <summary>
        /// 设置窗口背景色
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="color">颜色字符串</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "setWindowBackColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetWindowBackColorInternal(IntPtr id, IntPtr color);

        /// <summary>
        /// 设置窗口渲染尺寸
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setWindowRenderSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setWindowRenderSizeInternal(IntPtr id, float width, float height, int pixelWidth, int pixelHeight, int mode);


        /// <summary>
        /// 设置AI水印是否可见
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NWindow_setAIWatermarkVisible(IntPtr id, int visible);

        /// <summary>
        /// 设置AI水印位置
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NWindow_setAIWatermarkPosition(IntPtr id, int position);



        /// <summary>
        /// 设置拖拽信息变化回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setDrapInfoChangedCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetDrapInfoChangedCallbackInternal(CallBackFunction onDrapInfochanged);

        /// <summary>
        /// 创建组件容器
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr createWidgetContainer(IntPtr defaultContent);


        /// <summary>
        /// 设置当前播放组件回调
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setCurrentWidgetCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetCurrentWidgetCallbackInternal(CallBackFunction onCurrentWidgetCallback);



        /// <summary>
        /// 添加字体
        /// </summary>
        /// <param name="fontPath">字体路径</param>
        /// <param name="fontName">字体名称</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", EntryPoint = "addSystemFont", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NText_addSystemFont(IntPtr fontPath, IntPtr fontName);

        /// <summary>
        /// 刷新窗口
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool updateQuickWindow();


        /// <summary>
        /// 更新预览界面错误提示
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "updateErrorString", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int UpdateErrorStringInternal(IntPtr strErrorString);
        /// <summary>
        /// 设置日志保存目录
        /// </summary>
        /// <param name="fontPath">日志目录路径</param>
        /// <returns>结果（0=成功）</returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setLogPath(IntPtr fontPath);

        /// <summary>
        /// 截取窗口图片
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="fontPath">图片保存路径</param>
        /// <returns></returns>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int grabWindowImage(IntPtr id, IntPtr fontPath);

        /// <summary>
        /// 设置页面截图回调（预览库线程触发）
        /// </summary>
        /// <param name="onScreenShotCallback">回调函数</param>
        [DllImport("apppreviewcore.dll", EntryPoint = "setPageScreenShotCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPageScreenShotCallbackInternal(CallBackFunction onScreenShotCallback);

        /// <summary>
        /// 设置窗口最多展示的组件数量
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setWindowMaxWidgetCount(IntPtr id, int count);

        /// <summary>
        /// 设置组件数量达到最大限制回调（预览库线程触发）
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setWidgetFullCallback(CallBackFunction onWidgetFuTTCalTback);

        /// <summary>
        /// 安全设置鼠标滚轮回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetMouseWheelCallback(CallBackFunction callback)
        {
            if (callback == null)
                return;

            // The delegate is handed to native code as a Cdecl function pointer, as declared on
            // CallBackFunction.
            SetMouseWheelCallbackInternal(callback);
        }

        /// <summary>
        /// 回调组件预览状态
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setWidgetDurationCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetWidgetDurationCallbackInternal(CallBackFunction callback);

        /// <summary>
        /// 回调AI编辑
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setAiEditCallback(CallBackFunction onAiEditCallback);

        /// <summary>
        /// 隐藏删除按钮
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int setDeleteButtonInvisible(IntPtr id);

        /// <summary>
        /// 安全设置预览项目回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetDropCallback(CallBackFunction callback)
        {
            // Null is ignored; a non-null callback replaces the native registration.
            if (callback == null)
            {
                return;
            }

            SetDropCallbackInternal(callback);
        }

        /// <summary>
        /// 强制暂停预览
        /// </summary>
        /// <param name="id">窗口指针</param>
        /// <param name="state">预览状态</param>
        /// <returns></returns>
        public static int PausePreviewForce(IntPtr id, bool state)
        {
            // A zero id returns 0 here, not -1 as PausePreview does, and no native call is made.
            if (id == IntPtr.Zero)
            {
                return 0;
            }

            return PausePreviewForceInternal(id, state);
        }

        /// <summary>
        /// 设置设计器组件容器中组件显示的最大数量
        /// </summary>
        /// <param name="counts">组件最大数量</param>
        /// <returns></returns>
        public static int SetContainerMaxWidget(int counts)
        {
            // Values below 1 are raised to 1. For example, 0 or -5 both send 1, and 7 is sent
            // unchanged.
            if (counts < 1)
            {
                counts = 1;
            }

            return SetContainerMaxWidgetInternal(counts);
        }

        /// <summary>
        /// 设置预览库的设备型号
        /// </summary>
        public static int SetDeviceModel(string model)
        {
            // Null becomes an empty string, so native code always receives a valid NUL-terminated
            // ANSI buffer.
            var ptr = Marshal.StringToHGlobalAnsi(model ?? string.Empty);
            try
            {
                return SetDeviceModelInternal(ptr);
            }
            catch (Exception ex)
            {
                // Any exception from the native call is logged and reported as -1, unlike most
                // wrappers here, which let exceptions propagate.
                NLogHelper.LogError("SetDeviceModel error", ex);
                return -1;
            }
            finally
            {
                // The finally block frees the buffer on the success, the exception and the -1
                // paths alike.
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// 安全设置预览拖拽回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetDrapInfoChangedCallback(CallBackFunction callback)
        {
            // Null is skipped; the native registration is left unchanged.
            if (callback == null)
            {
                return;
            }

            SetDrapInfoChangedCallbackInternal(callback);
        }

        /// <summary>
        /// 回调组件预览状态
        /// </summary>
        public static void SetWidgetDurationCallback(CallBackFunction callback)
        {
            // Same null-skip rule as the other callback setters.
            if (callback == null)
            {
                return;
            }
            SetWidgetDurationCallbackInternal(callback);
        }



        /// <summary>
        /// 安全设置当前播放组件回调函数
        /// </summary>
        /// <param name="callback">回调函数，如果为 null 则跳过</param>
        public static void SetOnCurrentWidgetChanged(CallBackFunction callback)
        {
            // Null is skipped; otherwise it registers through setCurrentWidgetCallback.
            if (callback == null)
            {
                return;
            }

            SetCurrentWidgetCallbackInternal(callback);
        }

        /// <summary>
        /// 自己实现的：返回UTF8编码的指针
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static IntPtr StringToGlobalUtf8(string str)
        {
            // The caller owns the result and must release it with Marshal.FreeHGlobal. A null
            // string returns IntPtr.Zero and allocates nothing.
            if (str == null) return IntPtr.Zero;
            // The byte count can be larger than the character count. For example, "ab" gives 2
            // bytes, while "中" gives 3.
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // One extra byte holds the terminator: "ab" allocates 3 bytes and an empty string
            // allocates 1.
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0); // null terminator
            return ptr;
        }

        /// <summary>
        /// 展示/隐藏 LOGO
        /// </summary>
        public static int ShowLogo(IntPtr id, bool state)
        {
            // A zero id returns 0 without calling native showLogo.
            if (id == IntPtr.Zero)
            {
                return 0;
            }

            return showLogo(id, state);
            
        }

        /// <summary>
        /// 添加预览界面业务使用到的字体
        /// </summary>
        public static int AddSystemFont(string fontPath, string fontName)
        {
            // Returns 1, without calling native code, when either argument is null or empty or
            // when FileHelper.IsExistFile reports that the font file is missing.
            if(string.IsNullOrEmpty(fontPath) ||
                string.IsNullOrEmpty(fontName)||
                !FileHelper.IsExistFile(fontPath))
            {
                return 1;
            }
            // 字体路径
            using var pathHandle = new Utf8HGlobalHandle(fontPath);
            // Both handles are disposed when the method exits, which is after NText_addSystemFont
            // has returned, so both pointers stay valid for the whole call.
            using var nameHandle = new Utf8HGlobalHandle(fontName);

            return NText_addSystemFont(pathHandle.Pointer, nameHandle.Pointer);
        }

        /// <summary>
        /// 设置预览库日志目录
        /// </summary>
        public static void SetLogPath(string path)
        {
            // Null or empty paths are ignored. InitPreview also relies on this, though it performs
            // the same check itself.
            if (string.IsNullOrEmpty(path))
                return;

            // The handle is disposed when the method exits, after setLogPath has returned; the
            // native result is discarded.
            using var handle = new Utf8HGlobalHandle(path);
            setLogPath(handle.Pointer);
        }

        /// <summary>
        /// 截图
        /// </summary>
        public static int GrabWindowImage(IntPtr id, string fontPath  )
        {
            // Returns 0 without a native call when the id is zero or the target path is empty.
            if (id == IntPtr.Zero || string.IsNullOrEmpty(fontPath))
                return 0;

            // The save path crosses as the handle's pointer and is released when the method
            // returns.
            using var handle = new Utf8HGlobalHandle(fontPath);
            return grabWindowImage(id, handle.Pointer);
        }
        /// <summary>
        /// 截图回调
        /// </summary>
        public static void SetPageScreenShotCallback(CallBackFunction onScreenShotCallback)
        {
            // Null is skipped; the native side calls this callback from the preview library's
            // thread, per the import's comment.
            if (onScreenShotCallback == null)
            {
                return;
            }
            setPageScreenShotCallbackInternal(onScreenShotCallback);
        }



        /// <summary>
        /// 设置预览界面最多展示的组件数量
        /// </summary>
        /// <param name="id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int SetWindowWidgetMaxCount(IntPtr id,  int count)
        {
            // A zero id returns -1. The count is passed through unchanged, with no clamping,
            // unlike SetContainerMaxWidget.
            if (id == IntPtr.Zero  )
            {
                return -1;
            }

            return setWindowMaxWidgetCount(id, count);
        }

        /// <summary>
        /// Null is skipped; otherwise it registers through setWidgetFullCallback.
        /// </summary>
        public static void SetWidgetFullCalTback(CallBackFunction onWidgetFullCalTback)
        {
            if (onWidgetFullCalTback == null)
            {
                return;
            }
            setWidgetFullCallback(onWidgetFullCalTback);
        }

        //AI编辑回调
        public static void SetAiEditCallback(CallBackFunction onAiEditCallback)
        {
            // Null is skipped; otherwise it registers through setAiEditCallback.
            if (onAiEditCallback == null)
            {
                return;
            }
            setAiEditCallback(onAiEditCallback);
        }

        /// <summary>
        /// 设置预览隐藏删除按钮
        /// </summary>
        /// <param name="id"></param>
        public static void SetDeleteButtonInvisible(IntPtr id)
        {
            // A zero id returns early, and the native int result is discarded.
            if (id == IntPtr.Zero)
            {
                return;
            }

             setDeleteButtonInvisible(id);
        }

        #region 新增功能

        // 缓存委托，防止被 GC 提前回收，这是非常重要的一步，否则会导致非托管代码调用崩溃
        private static ExportWindowCallback _windowCreatedCallback;

        /// <summary>
        /// Holds the latest delegate given to setOnFrameReady, so it stays reachable while native
        /// code keeps its function pointer.
        /// </summary>
        private static FrameDataCallback _frameReadyCallback;

        /// <summary>
        /// Holds the latest delegate given to setCursorShapeCallback, for the same reason.
        /// </summary>
        private static CursorShapeCallback _cursorShapeCallback;

        #region --- Internal Imports ---
        /// <summary>
        /// Takes an ExportWindowCallback, which is marshalled to a function pointer valid only as
        /// long as the delegate is alive.
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "setOnWindowCreated", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]

        private static extern void setOnWindowCreatedInternal(ExportWindowCallback fun);

        [DllImport("apppreviewcore.dll", EntryPoint = "setOnFrameReady", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setOnFrameReadyInternal(FrameDataCallback fun);

        [DllImport("apppreviewcore.dll", EntryPoint = "setCursorShapeCallback", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCursorShapeCallbackInternal(CursorShapeCallback fun);

        /// <summary>
        /// Coordinates and the button code are sent through unchanged; no normalisation or zero-id
        /// check applies to these mouse calls.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sendMousePressEvent(int x, int y, int button);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sendMouseReleaseEvent(int x, int y, int button);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sendMouseMoveEvent(int x, int y, int buttons);

        /// <summary>
        /// Without a MarshalAs attribute, the bool control parameter is marshalled as a 4-byte
        /// Windows BOOL.
        /// </summary>
        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sendMouseWheelEvent(int x, int y, int deltaX, int deltaY, bool control);

        /// <summary>
        /// mimeData is a raw pointer, so CharSet.Ansi does not apply; the public wrapper passes a
        /// UTF-8 buffer.
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "sendDragEnterEvent", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sendDragEnterEventInternal(int x, int y, IntPtr mimeData, int proposedAction);

        [DllImport("apppreviewcore.dll", EntryPoint = "sendDragMoveEvent", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sendDragMoveEventInternal(int x, int y, IntPtr mimeData, int proposedAction);

        [DllImport("apppreviewcore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sendDragLeaveEvent();

        /// <summary>
        /// I1 marshals the native return value as a single byte, where nonzero is true.
        /// </summary>
        [DllImport("apppreviewcore.dll", EntryPoint = "sendDropEvent", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool sendDropEventInternal(int x, int y, IntPtr mimeData, int dropAction);
        #endregion





        #endregion

        // 保持委托引用的方法
        public static void setOnWindowCreated(ExportWindowCallback fun)
        {
            // The delegate is stored before it is registered, so native code never holds a pointer
            // to an unreachable delegate. A later call replaces both the static reference and the
            // native registration.
            if (fun == null)
            {
                return;
            }

            _windowCreatedCallback = fun; // 静态引用，防止 GC 回收
            setOnWindowCreatedInternal(fun);

        }
        /// <summary>
        /// Same order as setOnWindowCreated: keep the reference first, then register. Null leaves
        /// the previous delegate in place.
        /// </summary>
        public static void setOnFrameReady(FrameDataCallback fun)
        {
            if (fun == null)
            {
                return;
            }
            _frameReadyCallback = fun; // 静态引用，防止 GC 回收
            setOnFrameReadyInternal(fun);

        }

        /// <summary>
        /// Same keep-then-register order; the static field holds only the most recent cursor
        /// callback.
        /// </summary>
        public static void setCursorShapeCallback(CursorShapeCallback fun)
        {
            if (fun == null)
            {
                return;
            }
            _cursorShapeCallback = fun; // 静态引用，防止 GC 回收
            setCursorShapeCallbackInternal(fun);

        }

        public static int sendDragEnterEvent(int x, int y, string mimeData, int proposedAction)
        {
            // A null mimeData is sent as IntPtr.Zero, and the buffer is freed in finally even if
            // the native call throws.
            var ptr = StringToGlobalUtf8(mimeData);
            try
            {
                return sendDragEnterEventInternal(x, y, ptr, proposedAction);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Same UTF-8 marshalling and cleanup as sendDragEnterEvent.
        /// </summary>
        public static int sendDragMoveEvent(int x, int y, string mimeData, int proposedAction)
        {
            var ptr = StringToGlobalUtf8(mimeData);
            try
            {
                return sendDragMoveEventInternal(x, y, ptr, proposedAction);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Returns the single-byte native result, and frees the mime buffer before returning.
        /// </summary>
        public static bool sendDropEvent(int x, int y, string mimeData, int dropAction)
        {
            var ptr = StringToGlobalUtf8(mimeData);
            try
            {
                return sendDropEventInternal(x, y, ptr, dropAction);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Unlike the other window calls, the id comes in as a string and is sent as a UTF-8
        /// buffer. An empty or null id returns -1; otherwise sizes are normalised, e.g. (0, 50, 0,
        /// 0) becomes 1 × 50 logical and 1 × 50 pixels.
        /// </summary>
        public static int setWindowRenderSize(string id, float width, float height, int pixelWidth, int pixelHeight, int mode)
        {
            if (string.IsNullOrEmpty(id))
            {
                return -1;
            }

            var renderSize = NormalizeRenderSize(width, height, pixelWidth, pixelHeight);
            var idPtr = StringToGlobalUtf8(id);
            try
            {
                return setWindowRenderSizeInternal(idPtr, renderSize.LogicalWidth, renderSize.LogicalHeight, renderSize.PixelWidth, renderSize.PixelHeight, mode);
            }
            finally
            {
                Marshal.FreeHGlobal(idPtr);
            }
        }

        /// <summary>
        /// Receives two pointers from native code; setOnWindowCreated keeps the latest instance in
        /// _windowCreatedCallback.
        /// </summary>
        public delegate void ExportWindowCallback(IntPtr intPtr, IntPtr handle);

        /// <summary>
        /// Receives a window pointer, a frame data pointer, and the frame's width and height;
        /// setOnFrameReady keeps the latest instance in _frameReadyCallback.
        /// </summary>
        public delegate void FrameDataCallback(IntPtr winIdPtr, IntPtr dataPtr, int width, int height);

        /// <summary>
        /// Receives a single int cursor code; setCursorShapeCallback keeps the latest instance in
        /// _cursorShapeCallback.
        /// </summary>
        public delegate void CursorShapeCallback(int cursorType);



    }
}
