/*
 * Exercises the file layer on real disk folders: encryption round trips, a content store, backup
 * archiving and extraction with path checks, and the tab-separated logs. Tests use a fresh temp
 * folder from NewFolder or roots read from the test settings. The backup and log tests wipe their
 * fixed folder first, so leftovers from earlier runs can't change the counts.
 */
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using jalneLin.Filing.CommonLayer.Core;
using jalneLin.Filing.CommonLayer.Core.IO;
using jalneLin.Filing.CommonLayer.Core.Serialization;
using jalneLin.Filing.CommonLayer.Core.Utility;
using Xunit;

namespace CommonLayerTests;

public class FileTests
{
    /// <summary>
    /// Returns a new empty folder under the temp path, named by a fresh GUID so tests don't share
    /// folders; the settings tests reuse it.
    /// </summary>
    internal static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void FileEncryption_DecryptGivesTheBytesBack_WhateverThePathsForm()
    {
        var file = Path.Combine(NewFolder(), "secretfile.bin");
        var bytes = Encoding.UTF8.GetBytes("some secret text that spans more than one block");

        FileEncryption.Encrypt(new MemoryStream(bytes), file);

        // The bytes on disk must differ from the plaintext, and Decrypt must also accept a path
        // relative to the current directory.
        Assert.NotEqual(bytes, File.ReadAllBytes(file));
        using (var decrypted = FileEncryption.Decrypt(Path.GetRelativePath(Environment.CurrentDirectory, file)))
        {
            Assert.Equal(bytes, decrypted.ReadToEnd());
        }
        // Encrypting two bytes over the same file must decrypt to exactly those two bytes, with
        // nothing left over from the longer earlier content.
        FileEncryption.Encrypt(new MemoryStream(new byte[] { 1, 2 }), file);
        using (var shorter = FileEncryption.Decrypt(file))
        {
            Assert.Equal(new byte[] { 1, 2 }, shorter.ReadToEnd());
        }
    }

    [Fact]
    public void FileManager_SetsAndGetsContent_AndAMissingFileIsEmpty()
    {
        // The sub folder is never created here, so a missing folder must read as empty and
        // SetContent must create it; the second write replaces the first.
        var folder = Path.Combine(NewFolder(), "sub");
        var manager = new FileManager();

        Assert.Equal(string.Empty, manager.GetContent(folder, "missing.txt"));
        manager.SetContent(folder, "a.txt", "first");
        manager.SetContent(folder, "a.txt", "second");

        Assert.Equal("second", manager.GetContent(folder, "a.txt"));
    }

    [Fact]
    public void SerializationManager_ArchivesListsAndExtractsTheBackup()
    {
        var root = Config.Instance.GetAppSetting("DocRoot");
        var folder = Path.Combine(root, "Serialization");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.txt"), "A");
        File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "B");
        var manager = new SerializationManager();

        // Archiving deletes the source folder and returns a name relative to the root; Progress
        // then counts the two files and FileZipping names the last one handled, before extraction
        // restores both with their content.
        var archive = manager.ArchiveBackup();

        Assert.False(Directory.Exists(folder));
        Assert.True(File.Exists(Path.Combine(root, archive)));
        Assert.Equal(2, manager.Progress());
        Assert.EndsWith(Path.Combine("sub", "b.txt"), manager.FileZipping());
        Assert.Contains(archive, manager.GetBackupArchives());
        Assert.StartsWith("2 files extracted in ", manager.ExtractBackup(archive));
        Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "a.txt")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
    }

    [Fact]
    public void Backup_RefusesArchivesAndEntriesOutsideTheFolder()
    {
        var root = NewFolder();
        // The archive name starts with Serialization so it is listed as a backup, but its only
        // entry climbs out of the target folder with ../.
        using (var zip = new ZipOutputStream(File.Create(Path.Combine(root, "Serialization evil.zip"))))
        {
            zip.PutNextEntry(new ZipEntry("../evil.txt"));
            zip.Write(new byte[] { 1 }, 0, 1);
        }
        var backup = new Backup();

        Assert.Equal(new[] { "Serialization evil.zip" }, backup.GetBackupArchives(root));
        // An archive path leaving the root and an entry leaving the Serialization folder are both
        // refused, each with its own message, and no file appears beside the root.
        Assert.Contains("outside the document root", Assert.Throws<Exception>(() => backup.ExtractFiles(root, "../x.zip")).Message);
        Assert.Contains("outside the Serialization folder", Assert.Throws<Exception>(() => backup.ExtractFiles(root, "Serialization evil.zip")).Message);
        Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
        // CreateSample is expected to throw for a fresh, empty folder.
        Assert.Throws<Exception>(() => backup.CreateSample(NewFolder()));
    }

    [Fact]
    public void Logs_WriteAHeaderThenOneLinePerRecord()
    {
        var root = Config.Instance.GetAppSetting("LogRoot");
        if (Directory.Exists(root)) Directory.Delete(root, true);
        var when = new DateTime(2026, 1, 2, 3, 4, 5);

        Log.Access.Record("a", null, true, when, new List<string> { "x", "y" });
        Log.Access.Record("b");
        LogDB.Access.Record("db", (DateTime?)when);
        Report.Access.Record("r1", "r2");
        CustomLog.Access.Record("custom", "c", null);

        // Each log file holds a header, then one line per record: a timestamp, then tab-separated
        // values. Here null shows as ø, true as TRUE, a date as month/day/year with time, a list
        // joined by |, and each value is followed by a tab.
        var access = File.ReadAllLines(Path.Combine(root, "AccessLog.txt"));
        Assert.Equal(3, access.Length);
        Assert.StartsWith("Access Log - ", access[0]);
        Assert.EndsWith("\ta\tø\tTRUE\t01/02/2026 03:04:05\tx|y\t", access[1]);
        Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\tb\t$", access[2]);
        var db = File.ReadAllLines(Path.Combine(root, "DBLog.txt"));
        Assert.StartsWith("DB Log - ", db[0]);
        Assert.EndsWith("\tdb\t01/02/2026 03:04:05\t", db[1]);
        // Report reuses the access-log header and adds no tab after its last value.
        var report = File.ReadAllLines(Path.Combine(root, "Report.txt"));
        Assert.StartsWith("Access Log - ", report[0]);
        Assert.EndsWith("\tr1\tr2", report[1]);
        // The first argument names both the file and its header, and null is written as ~ here.
        var custom = File.ReadAllLines(Path.Combine(root, "custom.txt"));
        Assert.StartsWith("custom Log - ", custom[0]);
        Assert.EndsWith("\tc\t~", custom[1]);
    }
}
