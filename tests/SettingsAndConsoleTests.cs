/*
 * Covers configuration lookup and the console file helpers, which locate folders from a literal
 * path, a settings key or lines typed on standard input. Tests that need input replace Console.In
 * with a StringReader holding exactly the lines the helper asks for.
 */
using jalneLin.Filing.CommonLayer.Core.Console;
using jalneLin.Filing.CommonLayer.Core.Utility;
using Xunit;

namespace CommonLayerTests;

public class SettingsAndConsoleTests
{
    [Fact]
    public void GetAppSetting_ReadsTheTopKeyThenTheOsSection()
    {
        // A top-level key is read first, then the section for the running OS, so these
        // expectations hold on a Linux host; a missing key gives null.
        Assert.Equal("TestLogs", Config.Instance.GetAppSetting("LogRoot"));
        Assert.Equal("Linux value", Config.Instance.GetAppSetting("OsKey"));
        Assert.Null(Config.Instance.GetAppSetting("Missing"));
    }

    [Fact]
    public void GetFiles_FromPath_ListsTheMatchingFiles()
    {
        var folder = FileTests.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
        File.WriteAllText(Path.Combine(folder, "b.csv"), "b");

        // Only names matching the search pattern are returned.
        var files = IO.GetFiles(folder, IO.FilesOrigins.FromPath, "*.txt");

        Assert.Equal(new[] { "a.txt" }, files.Select(f => f.Name));
    }

    [Fact]
    public void GetFiles_FromInput_AsksForThePathOnce()
    {
        var folder = FileTests.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
        Console.SetIn(new StringReader(folder + "\n"));

        // With no arguments the folder comes from a single input line.
        var files = IO.GetFiles();

        Assert.Single(files);
        Assert.Equal("a.txt", Assert.Single(files).Name);
    }

    [Fact]
    public void GetFiles_And_GetFile_FromConfig_ThrowForAnUnknownKey()
    {
        // ToList forces enumeration, so the error is caught even if GetFiles only throws while
        // iterating.
        Assert.Throws<Exception>(() => IO.GetFiles("Missing", IO.FilesOrigins.FromConfig).ToList());
        Assert.Throws<Exception>(() => IO.GetFile("Missing", "a.txt", IO.FilesOrigins.FromConfig));
    }

    [Fact]
    public void GetFile_FromConfig_CombinesTheSettingsPathWithTheName()
    {
        // DocRoot names this relative folder, created first; the result is resolved against the
        // current directory.
        Directory.CreateDirectory("TestDocs");

        var file = IO.GetFile("DocRoot", "out.txt", IO.FilesOrigins.FromConfig);

        Assert.Equal(Path.GetFullPath(Path.Combine("TestDocs", "out.txt")), file.FullName);
    }

    [Fact]
    public void GetFile_FromInput_AsksForPathAndName_AndAMissingInputFileThrows()
    {
        var folder = FileTests.NewFolder();
        File.WriteAllText(Path.Combine(folder, "in.txt"), "in");
        Console.SetIn(new StringReader(folder + "\nin.txt\n"));

        // Reads the folder, then the file name, each from its own line; false makes a missing file
        // throw, while the default returns a FileInfo whose Exists is false.
        var file = IO.GetFile(null, null, IO.FilesOrigins.FromInput, false);

        Assert.Equal(Path.Combine(folder, "in.txt"), file.FullName);
        Assert.Throws<Exception>(() => IO.GetFile(folder, "missing.txt", IO.FilesOrigins.FromPath, false));
        Assert.False(IO.GetFile(folder, "missing.txt", IO.FilesOrigins.FromPath).Exists);
    }
}
