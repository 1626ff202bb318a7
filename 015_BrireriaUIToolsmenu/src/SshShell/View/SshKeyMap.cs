/*
 * Maps WPF keys to the strings a shell connection expects: control characters for Ctrl+letter and
 * escape sequences or single control characters for special keys. Each lookup takes only the key
 * and returns null when it has no entry, so callers check modifiers themselves and can try one
 * table after another. The tables are static and are only read.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.SshShell.View
{
    internal static class SshKeyMap
    {
        /// <summary>
        /// Keys that need no modifier: Tab, Backspace, the editing and paging keys, and F1 to F12.
        /// Each maps to a fixed string.
        /// </summary>
        private static readonly Dictionary<Key, string> _plainKeys = new()
        {
            { Key.Tab, "\t" },
            { Key.Back, "\b" },
            { Key.Insert, "\x1b[2~" },
            { Key.Delete, "\x1b[3~" },
            { Key.Home, "\x1b[1~" },
            { Key.End, "\x1b[4~" },
            { Key.Prior, "\x1b[5~" },
            { Key.Next, "\x1b[6~" },
            { Key.F1, "\x1bOP" },
            { Key.F2, "\x1bOQ" },
            { Key.F3, "\x1bOR" },
            { Key.F4, "\x1bOS" },
            { Key.F5, "\x1b[15~" },
            { Key.F6, "\x1b[17~" },
            { Key.F7, "\x1b[18~" },
            { Key.F8, "\x1b[19~" },
            { Key.F9, "\x1b[20~" },
            { Key.F10, "\x1b[21~" },
            { Key.F11, "\x1b[23~" },
            { Key.F12, "\x1b[24~" },
        };

        private static readonly Dictionary<Key, string> _arrowKeys = new()
        {
            { Key.Up, "\x1b[A" },
            { Key.Down, "\x1b[B" },
            { Key.Right, "\x1b[C" },
            { Key.Left, "\x1b[D" },
        };

        /// <summary>
        /// Ctrl combinations with bracket, pipe and Backspace keys, each sending a single
        /// character. Back also appears in the plain table with the same value, so either lookup
        /// gives the same result.
        /// </summary>
        private static readonly Dictionary<Key, string> _ctrlSpecialKeys = new()
        {
            { Key.OemOpenBrackets, "\x1b" },
            { Key.OemPipe, "\x1c" },
            { Key.OemCloseBrackets, "\x1d" },
            { Key.Back, "\b" },
        };

        /// <summary>
        /// Entries that need both Ctrl and Shift. This method does not check modifiers, so the
        /// caller must.
        /// </summary>
        private static readonly Dictionary<Key, string> _ctrlShiftSpecialKeys = new()
        {
            { Key.D6, "\x1e" },
            { Key.OemMinus, "\x1f" },
        };

        /// <summary>
        /// Returns null for any key outside A to Z. Modifiers are not checked here.
        /// </summary>
        public static string? TryGetControlLetter(Key key)
        {
            if (key >= Key.A && key <= Key.Z)
            {
                // This relies on Key.A to Key.Z being consecutive in the WPF enum. For example,
                // Key.C minus Key.A is 2, plus 1 gives 3, so Ctrl+C yields the single character
                // with code 3.
                char controlCharacter = (char)(1 + ((int)key - (int)Key.A));
                return controlCharacter.ToString();
            }

            return null;
        }

        public static string? TryGetPlain(Key key)
        {
            return _plainKeys.TryGetValue(key, out var value) ? value : null;
        }

        public static string? TryGetArrow(Key key)
        {
            return _arrowKeys.TryGetValue(key, out var value) ? value : null;
        }

        public static string? TryGetCtrlSpecial(Key key)
        {
            return _ctrlSpecialKeys.TryGetValue(key, out var value) ? value : null;
        }

        public static string? TryGetCtrlShiftSpecial(Key key)
        {
            return _ctrlShiftSpecialKeys.TryGetValue(key, out var value) ? value : null;
        }
    }
}
