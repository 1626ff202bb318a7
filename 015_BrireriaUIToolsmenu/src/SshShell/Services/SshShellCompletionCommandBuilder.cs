/*
 * Turns a partly typed shell line into an ls command that lists completion candidates for its last
 * path argument. TryBuild takes the command name before the first whitespace and picks the path
 * token. It rejects tokens with characters other than letters, digits, . _ / \ - and space. It
 * then splits the token at its last / and builds a glob from the directory part: cd and ls list
 * only directories with ls -1dp, and other commands list all entries with ls -1p. On false the
 * command stays empty, and errorMessage is set only when characters are rejected.
 */
using System;
using System.Text.RegularExpressions;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    internal static class SshShellCompletionCommandBuilder
    {
        private static readonly TimeSpan RegexMatchTimeout = TimeSpan.FromMilliseconds(200);
        private static readonly Regex SafeTokenPattern = new Regex(
            @"^[A-Za-z0-9._/\\\- ]*$",
            RegexOptions.Compiled,
            RegexMatchTimeout);

        public static bool TryBuild(string currentInput, out string shellCommand, out string errorMessage)
        {
            shellCommand = string.Empty;
            errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(currentInput))
            {
                return false;
            }

            // Input without any whitespace, such as "cd", has no argument yet and returns false.
            int firstSeparatorIndex = FindFirstWhitespace(currentInput);
            if (firstSeparatorIndex < 0)
            {
                return false;
            }

            string commandName = currentInput.Substring(0, firstSeparatorIndex).Trim();
            if (string.IsNullOrEmpty(commandName))
            {
                return false;
            }

            // For cd and ls everything after the first whitespace is one path, so "cd My Docs/x"
            // keeps "My Docs/x". Other commands take the text after the last unescaped whitespace,
            // and a result of -1 from that search makes Substring(0) take the whole input.
            int lastArgSeparatorIndex = IsSinglePathCommand(commandName)
                ? firstSeparatorIndex
                : FindLastArgumentSeparator(currentInput);

            string pathToken = currentInput.Substring(lastArgSeparatorIndex + 1).TrimStart();
            if (!IsSafeToken(pathToken))
            {
                errorMessage = "Tab completion rejected: unsupported characters in path.";
                return false;
            }

            (string dirPart, string prefix) = SplitPathToken(pathToken);
            if (!IsSafeToken(dirPart) || !IsSafeToken(prefix))
            {
                errorMessage = "Tab completion rejected: unsupported characters in path.";
                return false;
            }

            string escapedDirectory = EscapeForShell(dirPart);
            bool cdStyle = IsSinglePathCommand(commandName);
            string globPattern = cdStyle
                ? (string.IsNullOrEmpty(escapedDirectory) ? "*/" : escapedDirectory.TrimEnd('/') + "/*/")
                : (string.IsNullOrEmpty(escapedDirectory) ? "*" : escapedDirectory + "*");

            shellCommand = cdStyle
                ? "ls -1dp " + globPattern + " 2>/dev/null"
                : "ls -1p " + globPattern + " 2>/dev/null";

            return true;
        }

        public static string EscapeCompletionValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Only spaces are escaped here, unlike EscapeForShell, which also doubles backslashes.
            return value.Replace(" ", "\\ ");
        }

        private static bool IsSinglePathCommand(string commandName)
        {
            return string.Equals(commandName, "cd", StringComparison.OrdinalIgnoreCase)
                || string.Equals(commandName, "ls", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSafeToken(string token)
        {
            return string.IsNullOrEmpty(token) || SafeTokenPattern.IsMatch(token);
        }

        private static string EscapeForShell(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return string.Empty;
            }

            // Backslashes are doubled before spaces are escaped, so the backslash added for a
            // space is not doubled itself: "My Docs/" becomes "My\ Docs/".
            string escaped = token.Replace("\\", "\\\\");
            escaped = escaped.Replace(" ", "\\ ");
            return escaped;
        }

        private static (string DirPart, string Prefix) SplitPathToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return (string.Empty, string.Empty);
            }

            int slashIndex = token.LastIndexOf('/');
            if (slashIndex < 0)
            {
                return (string.Empty, token);
            }

            return (token.Substring(0, slashIndex + 1), token.Substring(slashIndex + 1));
        }

        private static int FindFirstWhitespace(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private static int FindLastArgumentSeparator(string text)
        {
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    continue;
                }

                if (!IsEscaped(text, i))
                {
                    return i;
                }
            }

            return -1;
        }

        private static bool IsEscaped(string text, int index)
        {
            int backslashCount = 0;
            for (int i = index - 1; i >= 0 && text[i] == '\\'; i--)
            {
                backslashCount++;
            }

            // An odd run of backslashes escapes the whitespace: in "cat a\ b" the space after one
            // backslash is skipped and the search goes on further left.
            return backslashCount % 2 == 1;
        }
    }
}
