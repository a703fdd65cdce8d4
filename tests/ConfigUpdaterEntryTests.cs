/*
 * Runs ConfigUpdaterEntry.Main against a fresh temporary tree, passing installer-style switches
 * that point at three folders inside it, then checks the rewritten files byte for byte. xUnit
 * builds a new instance per test, so each test gets its own root, and Dispose deletes it
 * recursively. The tests expect .dso files written as UTF-8, .ini, .env and .tcp files written as
 * Shift JIS, other files left alone, and exit code 0 on success or 1 when a file cannot be read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class ConfigUpdaterEntryTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("config-updater-").FullName;

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    /// <summary>
    /// Creates any missing parent folders so a test can place files at any depth, and returns the
    /// absolute path for the later byte comparison.
    /// </summary>
    private string Write(string relativePath, byte[] bytes)
    {
        string path = Path.Combine(root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private string[] InstallerArgs()
    {
        return new[] { "/TargetDir=" + root + "/app", "/AppDataFolder=" + root + "/data", "/PersonalFolder=" + root + "/home" };
    }

    [Fact]
    public void RewritesDsoFilesInAllThreeFoldersAsUtf8WithoutBom()
    {
        byte[] template = Encoding.UTF8.GetBytes("é [TargetDir]|[AppDataFolder]|[PersonalFolder]\n");
        // The uppercase extension and nested folders mean matching must ignore case and search all
        // subfolders of each root.
        string[] dsoFiles =
        {
            Write("app/main.dso", template),
            Write("app/sub/upper.DSO", template),
            Write("data/a/b/deep.dso", template),
            Write("home/user.dso", template),
        };
        string other = Write("app/notes.txt", template);

        Assert.Equal(0, ConfigUpdaterEntry.Main(InstallerArgs()));

        // No preamble bytes come before é here, so output that starts with a UTF-8 BOM fails this
        // comparison.
        byte[] expected = Encoding.UTF8.GetBytes($"é {root}/app|{root}/data|{root}/home\n");
        foreach (string file in dsoFiles)
        {
            Assert.Equal(expected, File.ReadAllBytes(file));
        }
        // The .txt file sits beside main.dso, so only the extension keeps it unchanged.
        Assert.Equal(template, File.ReadAllBytes(other));
    }

    [Fact]
    public void RewritesIniEnvAndTcpFilesAsShiftJis()
    {
        // 名前 in Shift JIS; the test writes raw bytes so that only the program can register the encoding.
        byte[] name = { 0x96, 0xBC, 0x91, 0x4F };
        byte[] template = name.Concat(Encoding.ASCII.GetBytes("=[TargetDir];[AppDataFolder];[PersonalFolder]\r\n")).Concat(name).ToArray();
        string[] files = { Write("app/setup.ini", template), Write("data/x/user.env", template), Write("home/link.tcp", template) };

        Assert.Equal(0, ConfigUpdaterEntry.Main(InstallerArgs()));

        byte[] expected = name.Concat(Encoding.ASCII.GetBytes($"={root}/app;{root}/data;{root}/home\r\n")).Concat(name).ToArray();
        foreach (string file in files)
        {
            Assert.Equal(expected, File.ReadAllBytes(file));
        }
    }

    [Fact]
    public void TakesTheInstallersCommandLine()
    {
        string file = Write("my app/settings.dso", Encoding.UTF8.GetBytes("[TargetDir];[AppDataFolder];[PersonalFolder]"));

        // The quoted path arrives split at its space; AppDataFolder arrives whole with its quotes stripped
        // and does not exist; PersonalFolder is missing.
        string[] args = { "/targetdir=\"" + root + "/my", "app\"", "/APPDATAFOLDER=" + root + "/missing folder" };

        Assert.Equal(0, ConfigUpdaterEntry.Main(args));
        // The missing PersonalFolder switch becomes an empty string, which leaves the trailing
        // semicolon.
        Assert.Equal($"{root}/my app;{root}/missing folder;", File.ReadAllText(file));
    }

    [Fact]
    public void ReturnsOneWhenAFileCannotBeRead()
    {
        Directory.CreateDirectory(Path.Combine(root, "app"));
        // The link's target does not exist, so the .dso name is listed in the folder but opening
        // it fails.
        File.CreateSymbolicLink(Path.Combine(root, "app/broken.dso"), Path.Combine(root, "nowhere"));

        Assert.Equal(1, ConfigUpdaterEntry.Main(InstallerArgs()));
    }
}
