using System;
using System.IO;

static class TestFiles
{
    /// <summary>
    /// A file of TestData in the output folder, as an absolute path.
    /// </summary>
    public static string Data(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);
    }

    /// <summary>
    /// A new empty folder under the system's temporary folder.
    /// </summary>
    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "hydro-mapview-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Writes text to a file of that name in a new folder and returns its path.
    /// </summary>
    public static string Write(string name, string text)
    {
        var path = Path.Combine(NewFolder(), name);
        File.WriteAllText(path, text);
        return path;
    }
}
