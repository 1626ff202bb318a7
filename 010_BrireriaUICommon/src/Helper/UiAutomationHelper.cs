/*
 * Assigns UI Automation ids to WPF elements. The inheritable attached properties ViewId and Role
 * supply name parts to a whole subtree. When EnableAutoId is set locally and the JSON config turns
 * traversal on, Loaded is hooked on that element. On load, the element and every descendant
 * reached through flagged children get an id built from view, role and name or type. That id is
 * normalised, given command and row suffixes, and made unique across the process under one lock.
 * The result is written to ControlId and to AutomationProperties.AutomationId, and an existing
 * AutomationId is never overwritten.
 */
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Config;

namespace Brireria.UI.Common.Helper
{
    public static class UiAutomationHelper
    {
        /// <summary>
        /// Inherits, so setting ViewId on a view root gives every descendant the same id prefix.
        /// </summary>
        public static readonly DependencyProperty ViewIdProperty =
            DependencyProperty.RegisterAttached("ViewId", typeof(string), typeof(UiAutomationHelper),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty RoleProperty =
            DependencyProperty.RegisterAttached("Role", typeof(string), typeof(UiAutomationHelper),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Not inherited, so each element has its own value. A ControlId present before traversal
        /// takes priority over generating an id.
        /// </summary>
        public static readonly DependencyProperty ControlIdProperty =
            DependencyProperty.RegisterAttached("ControlId", typeof(string), typeof(UiAutomationHelper),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Inherits, so children read true, but OnEnableAutoIdChanged hooks Loaded only where the
        /// value is set locally. Children that only inherit the flag are reached by the recursive
        /// walk from that root.
        /// </summary>
        public static readonly DependencyProperty EnableAutoIdProperty =
            DependencyProperty.RegisterAttached("EnableAutoId", typeof(bool), typeof(UiAutomationHelper),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnEnableAutoIdChanged));

        private static readonly object _idLock = new();
        private static readonly HashSet<string> _registeredIds = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the last sequence number handed out per base id, so later duplicates continue
        /// counting from it instead of restarting at 1.
        /// </summary>
        private static readonly Dictionary<string, int> _idCounters = new(StringComparer.OrdinalIgnoreCase);

        public static void SetViewId(DependencyObject element, string? value) => element.SetValue(ViewIdProperty, value);
        public static string? GetViewId(DependencyObject element) => (string?)element.GetValue(ViewIdProperty);

        public static void SetRole(DependencyObject element, string? value) => element.SetValue(RoleProperty, value);
        public static string? GetRole(DependencyObject element) => (string?)element.GetValue(RoleProperty);

        public static void SetControlId(DependencyObject element, string? value) => element.SetValue(ControlIdProperty, value);
        public static string? GetControlId(DependencyObject element) => (string?)element.GetValue(ControlIdProperty);

        public static void SetEnableAutoId(DependencyObject element, bool value) => element.SetValue(EnableAutoIdProperty, value);
        public static bool GetEnableAutoId(DependencyObject element) => (bool)element.GetValue(EnableAutoIdProperty);

        private static void OnEnableAutoIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            // Removing first means repeated changes never attach the handler twice.
            element.Loaded -= OnElementLoaded;
            // The callback also fires for inherited values. Those elements return here unhooked
            // and are left to their root's walk.
            if (element.ReadLocalValue(EnableAutoIdProperty) == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Also requires the config switch. When it is off, no element is hooked and no ids are
            // generated on load.
            if (GetEnableAutoId(element) && IsAutoIdTraversalEnabled())
            {
                element.Loaded += OnElementLoaded;
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement element)
            {
                return;
            }

            if (!GetEnableAutoId(element))
            {
                return;
            }

            // An AutomationId already on the root, including one from an earlier load, stops the
            // whole walk, so reloading does not relabel the subtree.
            if (!string.IsNullOrWhiteSpace(AutomationProperties.GetAutomationId(element)))
            {
                return;
            }

            ApplyAutomaticIdRecursive(element, isRoot: true);
        }

        private static bool IsAutoIdTraversalEnabled()
        {
            // The test override wins first, then the process-wide cache; the config file is read
            // only on the first call that reaches this point.
            if (_autoIdTraversalEnabledForTests.HasValue)
            {
                return _autoIdTraversalEnabledForTests.Value;
            }

            if (_autoIdTraversalEnabled.HasValue)
            {
                return _autoIdTraversalEnabled.Value;
            }

            var configPath = CommonFolderHelper.GetStartupPath(@"SoftwareConfig.json", @"Config");
            var WindowConfig = Base.Utils.Helper.iJsonConvert.DeserializeObject<SoftwareConfig>(Base.Utils.Helper.FileManager.StringFromFile(configPath));
            // A missing UiAutomation section or flag gives false, and that false is cached like a
            // true.
            bool enabled = WindowConfig?.UiAutomation?.EnableAutoIdTraversal == true;
            _autoIdTraversalEnabled = enabled;
            return enabled;
        }

        internal static void SetAutoIdTraversalEnabledForTests(bool? enabled)
        {
            _autoIdTraversalEnabledForTests = enabled;
            // Clearing the cache makes a later call with a null override read the config again.
            _autoIdTraversalEnabled = null;
        }

        internal static void ResetAutoIdStateForTests()
        {
            lock (_idLock)
            {
                _registeredIds.Clear();
                _idCounters.Clear();
            }
        }

        /// <summary>
        /// Walks depth-first, parent before children. A child without the flag is skipped together
        /// with its whole subtree in this walk.
        /// </summary>
        private static void ApplyAutomaticIdRecursive(FrameworkElement element, bool isRoot)
        {
            ApplyAutomaticId(element, isRoot);
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is FrameworkElement child && GetEnableAutoId(child))
                {
                    ApplyAutomaticIdRecursive(child, isRoot: false);
                }
            }
        }

        private static void ApplyAutomaticId(FrameworkElement element, bool isRoot)
        {
            var controlId = GetControlId(element);
            // An explicit ControlId is used verbatim. It is not normalised, not registered for
            // uniqueness, and applied only if no AutomationId exists.
            if (!string.IsNullOrWhiteSpace(controlId))
            {
                EnsureAutomationId(element, controlId);
                return;
            }

            if (!string.IsNullOrWhiteSpace(AutomationProperties.GetAutomationId(element)))
            {
                return;
            }

            var viewId = FindViewId(element);
            var role = FindRole(element);
            // The root always uses its type name, even when named. Example: viewId "Orders View",
            // role "Toolbar", and a non-root element named "SaveButton" give
            // "orders-view.toolbar.savebutton".
            var hasName = !isRoot && !string.IsNullOrWhiteSpace(element.Name);
            var baseName = hasName ? element.Name : element.GetType().Name;
            var id = BuildId(viewId, role, baseName);
            var resolvedId = ResolveUniqueId(element, id, hasName);
            // Storing the id in ControlId means a later traversal takes the ControlId branch and
            // reuses it instead of registering a new sequenced id.
            SetControlId(element, resolvedId);
            EnsureAutomationId(element, resolvedId);
        }

        /// <summary>
        /// 已命名元素不追加 Command 后缀（沿用 x:Name 指定的语义名）；
        /// 未命名元素优先追加 Command 绑定名称后缀；列表行内元素追加行号，重复时追加序列号。
        /// 所有 ID 均受 HashSet 唯一性保护。
        /// </summary>
        private static string ResolveUniqueId(FrameworkElement element, string baseId, bool hasName)
        {
            // Example: an unnamed Button under "orders", with Command bound to "Vm.SaveCommand"
            // and placed in ListBox row 2, becomes "orders.button.savecommand-row2". A repeat of
            // that id becomes "orders.button.savecommand-row2-1".
            var suffixed = baseId;

            if (!hasName)
            {
                var commandSuffix = TryGetCommandSuffix(element);
                if (!string.IsNullOrWhiteSpace(commandSuffix))
                {
                    suffixed = baseId + "." + commandSuffix;
                }
            }

            // The row suffix applies to named elements as well.
            var rowIndex = TryGetListRowIndex(element);
            if (rowIndex.HasValue)
            {
                suffixed = $"{suffixed}-row{rowIndex.Value}";
            }

            return EnsureUniqueWithSequence(suffixed);
        }

        private static string EnsureUniqueWithSequence(string id)
        {
            lock (_idLock)
            {
                // The first request for an id returns it unchanged. Otherwise counting resumes
                // from the stored counter, starting at 0 if none, and skips any sequenced id
                // already taken. Example: if "a" and "a-1" are registered, the next "a" gets
                // "a-2".
                if (_registeredIds.Add(id))
                {
                    return id;
                }

                _idCounters.TryGetValue(id, out int counter);
                string sequenced;
                do { counter++; sequenced = $"{id}-{counter}"; }
                while (!_registeredIds.Add(sequenced));

                _idCounters[id] = counter;
                return sequenced;
            }
        }

        private static string? TryGetCommandSuffix(FrameworkElement element)
        {
            // Only a binding on ButtonBase.CommandProperty counts. A command assigned without a
            // binding gives no suffix.
            var binding = element.GetBindingExpression(ButtonBase.CommandProperty);
            var path = binding?.ParentBinding?.Path?.Path;
            if (path != null && !string.IsNullOrWhiteSpace(path))
            {
                // Takes the last path segment, so "Vm.Orders.SaveCommand" yields "savecommand".
                var lastSegment = path.Split('.').LastOrDefault() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(lastSegment))
                {
                    return Normalize(lastSegment);
                }
            }

            return null;
        }

        private static int? TryGetListRowIndex(FrameworkElement element)
        {
            // Climbs visual parents from the element itself, and the innermost DataGridRow or
            // ListBoxItem decides. ListViewItem and ComboBoxItem derive from ListBoxItem and also
            // count. A container with no owning ItemsControl, or with index -1, gives no suffix.
            DependencyObject? parent = element;
            while (parent != null)
            {
                if (parent is DataGridRow dgr)
                {
                    var ic = ItemsControl.ItemsControlFromItemContainer(dgr);
                    if (ic == null) break;
                    int idx = ic.ItemContainerGenerator.IndexFromContainer(dgr);
                    if (idx >= 0) return idx;
                    break;
                }
                if (parent is ListBoxItem lbi)
                {
                    var ic = ItemsControl.ItemsControlFromItemContainer(lbi);
                    if (ic == null) break;
                    int idx = ic.ItemContainerGenerator.IndexFromContainer(lbi);
                    if (idx >= 0) return idx;
                    break;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private static string? FindViewId(DependencyObject element)
        {
            // GetViewId already returns inherited values, so the first step normally answers. The
            // walk continues past elements whose value is empty or whitespace.
            DependencyObject? parent = element;
            while (parent != null)
            {
                var value = GetViewId(parent);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        private static string? FindRole(DependencyObject element)
        {
            DependencyObject? parent = element;
            while (parent != null)
            {
                var value = GetRole(parent);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        private static void EnsureAutomationId(FrameworkElement element, string? id)
        {
            // Never overwrites an AutomationId set in XAML or assigned earlier.
            if (string.IsNullOrWhiteSpace(AutomationProperties.GetAutomationId(element)))
            {
                AutomationProperties.SetAutomationId(element, id);
            }
        }

        private static string BuildId(string? viewId, string? role, string? baseName)
        {
            // Empty or whitespace parts are skipped along with their dot. Example: viewId null,
            // role "Dialog" and baseName "TextBox" give "dialog.textbox".
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(viewId))
            {
                sb.Append(Normalize(viewId));
            }

            if (!string.IsNullOrWhiteSpace(role))
            {
                if (sb.Length > 0)
                {
                    sb.Append('.');
                }

                sb.Append(Normalize(role));
            }

            if (!string.IsNullOrWhiteSpace(baseName))
            {
                if (sb.Length > 0)
                {
                    sb.Append('.');
                }

                sb.Append(Normalize(baseName));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Examples: "Save Command!" becomes "save-command", and " a" keeps a leading dash as "-a".
        /// Letters outside ASCII pass IsLetterOrDigit and are kept.
        /// </summary>
        private static string Normalize(string value)
        {
            // 字母数字转为小写，其余连续字符合并为一个 "-"
            var sb = new StringBuilder(value.Length);
            bool previousDash = false;
            foreach (var ch in value)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    sb.Append(char.ToLowerInvariant(ch));
                    previousDash = false;
                    continue;
                }

                if (!previousDash)
                {
                    sb.Append('-');
                    previousDash = true;
                }
            }

            // Only empty input reaches "element". Input made only of separators, such as "--",
            // yields an empty string after the trailing dash is trimmed.
            if (sb.Length == 0)
            {
                return "element";
            }

            if (sb[sb.Length - 1] == '-')
            {
                sb.Length -= 1;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Test-only entry points expose the private builders. ApplyAutomaticIdsForTests skips the
        /// config switch, the root flag and the existing-id check done in OnElementLoaded.
        /// </summary>
        internal static string BuildAutomationIdForTests(string? viewId, string? role, string? baseName)
        {
            return BuildId(viewId, role, baseName);
        }

        internal static string NormalizeAutomationIdPartForTests(string value)
        {
            return Normalize(value);
        }

        internal static void ApplyAutomaticIdsForTests(FrameworkElement element)
        {
            ApplyAutomaticIdRecursive(element, isRoot: true);
        }

        /// <summary>
        /// Caches the config result and stays null until the first read.
        /// </summary>
        private static bool? _autoIdTraversalEnabled;
        private static bool? _autoIdTraversalEnabledForTests;

        /// <summary>
        /// Mirrors the JSON path UiAutomation.EnableAutoIdTraversal; the rest of the config file is
        /// ignored here.
        /// </summary>
        private sealed class SoftwareConfig
        {
            public UiAutomationConfig? UiAutomation { get; set; }
        }

        private sealed class UiAutomationConfig
        {
            public bool? EnableAutoIdTraversal { get; set; }
        }
    }
}
