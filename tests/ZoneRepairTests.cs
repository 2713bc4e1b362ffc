/*
 * Tests ZoneRepair against a temp folder that the constructor fills with every classic zone file,
 * each holding the text zone, plus bazaar.eqg and lavastorm.eqg; Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using TortaZo;
using Xunit;

public class ZoneRepairTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ZoneRepairTests()
    {
        Directory.CreateDirectory(root);
        foreach (string[] f in ZoneHashes.Files) File.WriteAllText(Path.Combine(root, f[0]), "zone");
        File.WriteAllText(Path.Combine(root, "bazaar.eqg"), "eqg");
        File.WriteAllText(Path.Combine(root, "lavastorm.eqg"), "eqg");
    }

    public void Dispose() { Directory.Delete(root, true); }

    [Fact]
    public void DisableConflictsMovesBothEqgFilesIntoTheBackup()
    {
        // The backup argument is relative to root, and the return value counts the files moved.
        Assert.Equal(2, ZoneRepair.DisableConflicts(root, "NorvoNex-Backups/Zone-Repair-t"));
        string backup = Path.Combine(root, "NorvoNex-Backups", "Zone-Repair-t");
        Assert.Equal(new[] { "bazaar.eqg", "lavastorm.eqg" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
        Assert.False(File.Exists(Path.Combine(root, "bazaar.eqg")) || File.Exists(Path.Combine(root, "lavastorm.eqg")));
    }

    [Fact]
    public void DisableConflictsMovesNothingWhenAClassicFileIsEmpty()
    {
        // One empty classic file makes DisableConflicts throw an exception naming it, before any
        // file moves or the backup folder is created.
        File.WriteAllText(Path.Combine(root, "ecommons_chr.s3d"), "");
        Assert.Contains("ecommons_chr.s3d", Assert.Throws<IOException>(() => ZoneRepair.DisableConflicts(root, "NorvoNex-Backups/t")).Message);
        Assert.True(File.Exists(Path.Combine(root, "bazaar.eqg")) && File.Exists(Path.Combine(root, "lavastorm.eqg")));
        Assert.False(Directory.Exists(Path.Combine(root, "NorvoNex-Backups")));
    }

    /// <summary>
    /// Covers a rooted path, a drive-relative form and a parent-folder escape; each must throw
    /// IOException.
    /// </summary>
    [Theory]
    [InlineData("/etc/passwd")]
    [InlineData("C:x")]
    [InlineData("../outside.s3d")]
    public void SafePathRefusesPathsThatLeaveTheFolder(string relative)
    {
        Assert.Throws<IOException>(() => ZoneRepair.SafePath(root, relative));
    }
}
