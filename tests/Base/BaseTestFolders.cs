namespace Brireria.Tests.Base;

/// <summary>
/// Points the program's data folder (LocalApplicationData, i.e. XDG_DATA_HOME here) at one temporary folder for the test run.
/// </summary>
internal static class BaseTestFolders
{
    public static readonly string Root = Init();

    private static string Init()
    {
        var existing = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (!string.IsNullOrEmpty(existing) && existing.StartsWith(Path.GetTempPath()))
        {
            return existing;
        }
        var root = Path.Combine(Path.GetTempPath(), "brireria-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        return root;
    }
}
