/*
 * Cleans one line of raw terminal output for display. Sanitize removes OSC, CSI and ESC = / ESC >
 * sequences by regex, then walks the text, dropping stray ESC and BEL and applying carriage return
 * and backspace the way a terminal overwrites a line.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    public sealed class SshShellOutputParser
    {
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);
        private static readonly Regex AnsiCsiRegex = new Regex(
            @"\x1b\[\??[0-9;]*[ -/]*[@-~]",
            RegexOptions.Compiled,
            RegexTimeout);
        private static readonly Regex AnsiOscRegex = new Regex(
            @"\x1b\][^\x07]*\x07",
            RegexOptions.Compiled,
            RegexTimeout);
        private static readonly Regex AnsiSimpleRegex = new Regex(
            @"\x1b[=>]",
            RegexOptions.Compiled,
            RegexTimeout);

        public string Sanitize(string rawLine)
        {
            if (string.IsNullOrEmpty(rawLine))
            {
                return string.Empty;
            }

            string cleaned = rawLine;

            // An OSC sequence without a closing BEL is not matched here and only loses its ESC in
            // the loop below.
            cleaned = AnsiOscRegex.Replace(cleaned, string.Empty);
            cleaned = AnsiCsiRegex.Replace(cleaned, string.Empty);
            cleaned = AnsiSimpleRegex.Replace(cleaned, string.Empty);

            var sb = new StringBuilder(cleaned.Length);
            foreach (char c in cleaned)
            {
                switch (c)
                {
                    case '\x1b':
                    case '\a':
                        continue;
                    case '\r':
                        // A carriage return clears what has been collected, so only the text after
                        // the last CR stays: "abc\rxy" gives "xy".
                        sb.Length = 0;
                        continue;
                    case '\b':
                    case '\x7f':
                        // Backspace and DEL remove the previous char, so "ab\bc" gives "ac"; at
                        // the start of the line they do nothing.
                        if (sb.Length > 0)
                        {
                            sb.Length--;
                        }
                        continue;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
