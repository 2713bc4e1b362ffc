extern alias Launcher;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Launcher::TortaZo;
using Xunit;

public class LauncherTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own empty pair of folders.
    /// </summary>
    readonly string root = Temp(), server = Temp();

    static string Temp()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
        Directory.Delete(server, true);
    }

    static string Sha256(byte[] data)
    {
        using (var sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
    }

    // Serves "served <path>" for each path from a file:// folder and returns its manifest's URL;
    // the file named by wrongHash is listed with another file's hash.
    string Serve(string[] paths, string wrongHash = null)
    {
        var entries = paths.Select(p =>
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("served " + p);
            // Paths starting with .. are listed in the manifest but not written, keeping the
            // server folder intact.
            if (!p.StartsWith("..")) File.WriteAllBytes(Path.Combine(server, p), data);
            // wrongHash gets the hash of a single byte, so its download can never match.
            string sha = Sha256(p == wrongHash ? new byte[] { 1 } : data);
            return "{\"path\":\"" + p + "\",\"size\":" + data.Length + ",\"sha256\":\"" + sha + "\"}";
        });
        string manifest = Path.Combine(server, "manifest.json");
        // The trailing slash lets Patch append each path straight onto base_url.
        File.WriteAllText(manifest, "{\"version\":\"t1\",\"base_url\":\"" + new Uri(server + "/").AbsoluteUri
            + "\",\"login_server\":\"localhost:5998\",\"files\":[" + string.Join(",", entries) + "]}");
        return new Uri(manifest).AbsoluteUri;
    }

    static readonly string[] Classic = ZoneHashes.Files.Select(f => f[0]).ToArray();

    [Fact]
    public void PatchFetchesReplacesWritesHostAndMovesConflicts()
    {
        // An outdated classic file checks the backup copy; the two eqg files are the conflicts
        // expected to move.
        File.WriteAllText(Path.Combine(root, "bazaar.s3d"), "old");
        File.WriteAllText(Path.Combine(root, "bazaar.eqg"), "eqg");
        File.WriteAllText(Path.Combine(root, "lavastorm.eqg"), "eqg");
        string url = Serve(Classic);

        string shown = LauncherForm.Patch(root, url);

        Assert.Contains("Version t1: 9 file(s) fetched, 2 conflicting", shown);
        foreach (string f in Classic) Assert.Equal("served " + f, File.ReadAllText(Path.Combine(root, f)));
        string backup = Directory.GetDirectories(Path.Combine(root, "NorvoNex-Backups")).Single();
        Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "bazaar.s3d")));
        Assert.True(File.Exists(Path.Combine(backup, "bazaar.eqg")) && File.Exists(Path.Combine(backup, "lavastorm.eqg")));
        Assert.False(File.Exists(Path.Combine(root, "bazaar.eqg")));
        Assert.Equal("[Registration Servers]\r\n{\r\n\"localhost:5998\"\r\n}\r\n[Login Servers]\r\n{\r\n\"localhost:5998\"\r\n}\r\n",
            File.ReadAllText(Path.Combine(root, "eqhost.txt")));

        // A second run finds everything in place and changes nothing.
        Assert.Contains("0 file(s) fetched, 0 conflicting", LauncherForm.Patch(root, url));
        // Nothing was moved on the rerun, so no second backup folder appears.
        Assert.Single(Directory.GetDirectories(Path.Combine(root, "NorvoNex-Backups")));
    }

    [Fact]
    public void PathOutsideTheFolderStopsTheRunWithNothingWritten()
    {
        // The bad path comes second, so an empty root shows the check ran before bazaar.s3d was
        // fetched.
        string url = Serve(new[] { "bazaar.s3d", "../evil.s3d" });
        Assert.Throws<IOException>(() => LauncherForm.Patch(root, url));
        Assert.Empty(Directory.GetFileSystemEntries(root));
    }

    [Fact]
    public void FetchedFileWithAnotherHashIsNotInstalled()
    {
        string url = Serve(new[] { "bazaar.s3d" }, "bazaar.s3d");
        Assert.Contains("bazaar.s3d", Assert.Throws<IOException>(() => LauncherForm.Patch(root, url)).Message);
        Assert.False(File.Exists(Path.Combine(root, "bazaar.s3d")));
    }

    [Fact]
    public void PatchRefusesWhileTheGameRuns()
    {
        string game = Path.Combine(server, "eqgame");
        // A copy of /bin/sleep named eqgame gives a running process with that name for 30 seconds;
        // this needs a Unix host.
        File.Copy("/bin/sleep", game);
        Process.Start("chmod", "+x " + game).WaitForExit();
        using (Process running = Process.Start(game, "30"))
        {
            // The finally block kills the sleeper even when the assertion fails, so it cannot
            // outlive the test.
            try { Assert.Contains("Patch / Repair", Assert.Throws<IOException>(() => LauncherForm.Patch(root, Serve(Classic))).Message); }
            finally { running.Kill(); running.WaitForExit(); }
        }
        Assert.Empty(Directory.GetFileSystemEntries(root));
    }

    [Fact]
    public void PlayStartsTheGameInItsFolderWithPatchme()
    {
        string game = Path.Combine(root, "eqgame.exe");
        // The script writes its working directory and arguments to started.txt, which the
        // assertion checks for root and patchme.
        File.WriteAllText(game, "#!/bin/sh\necho \"$(pwd) $*\" > started.txt\n");
        Process.Start("chmod", "+x " + game).WaitForExit();
        using (Process started = LauncherForm.Play(root)) started.WaitForExit();
        Assert.Equal(Path.GetFullPath(root) + " patchme", File.ReadAllText(Path.Combine(root, "started.txt")).Trim());
    }
}
