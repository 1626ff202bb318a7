/*
 * Lets the user pick a save target from a dialog that lists ready removable drives and the
 * desktop. GetUSBDrives fills MemoryDevices, which maps display names to root paths, and
 * MemoryPaths, the names shown. SelectedMemoryPath tracks the pick and enables Confirm. On confirm
 * the chosen root path is copied into SelectedPath and ConfirmCommand runs with the window as its
 * parameter. The window does not close itself on confirm, but cancel, close and a click on the
 * background grid all close it. A language change rebuilds the list and selects the same root
 * again.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

using Window = System.Windows.Window;

namespace Brireria.UI.Common.View;

/// <summary>
/// UDiskPlayWindow.xaml 的交互逻辑
/// </summary>
public partial class UDiskPlayWindow : MaskWindow
{
    public UDiskPlayWindow()
    {
        InitializeComponent();
        // Owning the window keeps it above the main window.
        Owner = Application.Current.MainWindow;

        // Only the size is copied from the main window; the position is not set here.
        Width = ((FrameworkElement)Application.Current.MainWindow).ActualWidth;
        Height = ((FrameworkElement)Application.Current.MainWindow).ActualHeight;


        // Removing first ensures the handler is attached once. The event is static, so the handler
        // is removed when this window closes.
        Config.CommonAppConfig.AppLanguageChanged -= LanguageChanged;
        Config.CommonAppConfig.AppLanguageChanged += LanguageChanged;
        Closed += (_, _) => Config.CommonAppConfig.AppLanguageChanged -= LanguageChanged;

        // Both modes start off, and callers set them after construction.
        PlayMode = false;
        CopyMode = false;

        // The list is built here and rebuilt only on a language change, so drives plugged in later
        // do not show until then.
        GetUSBDrives();
    }

    /// <summary>
    /// MemoryPaths feeds the bound list, and MemoryDevices turns a shown name back into a root
    /// path.
    /// </summary>
    public ObservableCollection<string> MemoryPaths { get; set; } = [];
    private Dictionary<string, string> MemoryDevices = new();

    /// <summary>
    /// Mirrors SelectedMemoryPath; only LanguageChanged reads it.
    /// </summary>
    private string _selectedPath = string.Empty;

    private void LanguageChanged(object? sender, Config.LanguageType e)
    {
        // The root is read before the rebuild because GetUSBDrives clears the dictionary. If the
        // name is unknown, selectedRoot is null, nothing matches, and the first entry is used.
        MemoryDevices.TryGetValue(_selectedPath ?? string.Empty, out var selectedRoot);
        GetUSBDrives();
        // The list is rebuilt, and the entry is found again by its root path because display names
        // change with the language. If it is gone, the first entry is used, or nothing when the
        // list is empty.
        SelectedMemoryPath = MemoryPaths.FirstOrDefault(x => MemoryDevices.TryGetValue(x, out var root) && root == selectedRoot)
            ?? MemoryPaths.FirstOrDefault() ?? string.Empty;
    }

    private string _selectedMemoryPath = string.Empty;

    /// <summary>
    /// A plain property with no change notification; an empty value turns CanConfirm off.
    /// </summary>
    public string SelectedMemoryPath
    {
        get => _selectedMemoryPath;
        set
        {
            _selectedMemoryPath = value;
            _selectedPath = value;
            CanConfirm = !string.IsNullOrEmpty(value);
        }
    }

    public static readonly DependencyProperty WindowTitleProperty =
        DependencyProperty.Register(nameof(WindowTitle), typeof(string), typeof(UDiskPlayWindow),
            new PropertyMetadata("Default Title"));

    public string WindowTitle
    {
        get => (string)GetValue(WindowTitleProperty);
        set => SetValue(WindowTitleProperty, value);
    }

    public static readonly DependencyProperty PlayModeProperty =
        DependencyProperty.Register(nameof(PlayMode), typeof(bool), typeof(UDiskPlayWindow),
            new PropertyMetadata(false));

    public bool PlayMode
    {
        get => (bool)GetValue(PlayModeProperty);
        set => SetValue(PlayModeProperty, value);
    }

    public static readonly DependencyProperty CopyModeProperty =
        DependencyProperty.Register(nameof(CopyMode), typeof(bool), typeof(UDiskPlayWindow), new PropertyMetadata(false));

    public bool CopyMode
    {
        get => (bool)GetValue(CopyModeProperty);
        set => SetValue(CopyModeProperty, value);
    }
    
    /// <summary>
    /// Defaults to the desktop and is overwritten with the chosen root on confirm.
    /// </summary>
    public static readonly DependencyProperty SelectedPathProperty =
        DependencyProperty.Register(nameof(SelectedPath), typeof(string), typeof(UDiskPlayWindow),
            new PropertyMetadata(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));

    public string SelectedPath
    {
        get => (string)GetValue(SelectedPathProperty);
        set => SetValue(SelectedPathProperty, value);
    }

    public static readonly DependencyProperty CanConfirmProperty =
        DependencyProperty.Register(nameof(CanConfirm), typeof(bool), typeof(UDiskPlayWindow),
            new PropertyMetadata(false));

    public bool CanConfirm
    {
        get => (bool)GetValue(CanConfirmProperty);
        set => SetValue(CanConfirmProperty, value);
    }

    public static readonly DependencyProperty PlayPasswordProperty =
        DependencyProperty.Register(nameof(PlayPassword), typeof(string), typeof(UDiskPlayWindow),
            new PropertyMetadata(string.Empty));

    public string PlayPassword
    {
        get => (string)GetValue(PlayPasswordProperty);
        set => SetValue(PlayPasswordProperty, value);
    }

    /// <summary>
    /// Has no default value, so it stays null unless set, hence the null-conditional call below.
    /// </summary>
    public static readonly DependencyProperty ConfirmCommandProperty =
        DependencyProperty.Register(nameof(ConfirmCommand), typeof(System.Windows.Input.ICommand),
            typeof(UDiskPlayWindow));

    public System.Windows.Input.ICommand ConfirmCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(ConfirmCommandProperty);
        set => SetValue(ConfirmCommandProperty, value);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Turns the shown name into its root path, "BACKUP(E:)" into "E:\", before the command
        // reads SelectedPath from the window.
        SelectedPath = MemoryDevices[SelectedMemoryPath];
        ConfirmCommand?.Execute(this);
    }

    /// <summary>
    /// Any mouse button on the grid closes the window.
    /// </summary>
    private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Close();
    }

    private void GetUSBDrives()
    {
        try
        {
            // Both collections are cleared first so a rebuild does not duplicate entries.
            MemoryDevices.Clear();
            MemoryPaths.Clear();
            // 添加桌面作为默认选项
            MemoryDevices[ResourceDictionaryManager.GetResource("SaveToDesktop")] =
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop) ?? "";

            // 获取所有可移动驱动器
            var drives = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .ToList();

            // The name is the volume label, or the localized fallback, followed by the drive
            // letter without its backslash: label "BACKUP" on "E:\" gives "BACKUP(E:)".
            foreach (var drive in drives)
            {
                string driveDisplayName;
                // 格式化显示名称
                if (!string.IsNullOrEmpty(drive.VolumeLabel))
                    driveDisplayName = $"{drive.VolumeLabel}({drive.Name.TrimEnd('\\')})";
                else
                    driveDisplayName = $"{ResourceDictionaryManager.GetResource("RemovableDisc")}({drive.Name.TrimEnd('\\')})";
                // The root directory's full path, such as "E:\", is what confirm hands on.
                MemoryDevices[driveDisplayName] = drive.RootDirectory.FullName;
                MemoryPaths.Add(driveDisplayName);
            }

            // The desktop enters the dictionary first but is added to the list last, so it appears
            // at the bottom.
            MemoryPaths.Add(ResourceDictionaryManager.GetResource("SaveToDesktop"));
        }
        catch (Exception ex)
        {
            // Entries added before the exception stay in place, and the desktop entry may be
            // missing from the list.
            NLogHelper.LogInfo($"获取U盘信息失败 {ex.Message}");
        }
    }
}
