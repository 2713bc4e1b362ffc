/*
 * Guards and performs file changes inside a game folder. RequireClosedGame refuses to run while an
 * eqgame process exists. Each path in Preserve and DisableConflicts passes through SafePath, which
 * keeps it under the root and off linked entries. Preserve copies a file into a backup subfolder,
 * while DisableConflicts confirms the classic zone files are present and then moves two .eqg files
 * into that backup.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TortaZo
{
    static class ZoneRepair
    {
        internal static readonly string[] Zones = {"bazaar", "lavastorm", "ecommons"};
        internal static void RequireClosedGame()
        {
            // Throws on the first match; an empty result lets the call return normally.
            foreach (Process p in Process.GetProcessesByName("eqgame"))
            { p.Dispose(); throw new IOException("Fully close all EverQuest windows before using Patch / Repair."); }
        }
        internal static string SafePath(string root, string relative)
        {
            // The trailing separator keeps a sibling such as C:\Game2 from passing the prefix test
            // for C:\Game.
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (String.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.Contains(":"))
                throw new IOException("Unsafe patch path.");
            string full = Path.GetFullPath(Path.Combine(fullRoot, relative.Replace('/', Path.DirectorySeparatorChar)));
            // Example: root C:\Game with "../x" resolves to C:\x and fails here.
            if (!full.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Patch path is outside the game folder.");
            // Walks upward from the target, checking each existing level for a reparse point,
            // including the root itself, before stopping.
            for (string probe = full; probe != null; probe = Path.GetDirectoryName(probe))
            {
                if ((File.Exists(probe) || Directory.Exists(probe)) && (File.GetAttributes(probe) & FileAttributes.ReparsePoint) != 0)
                    throw new IOException("Please use a regular game folder without linked folders or files.");
                if (probe.TrimEnd(Path.DirectorySeparatorChar).Equals(fullRoot.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    break;
            }
            return full;
        }
        internal static void Preserve(string root, string relative, string backup)
        {
            string src = SafePath(root, relative);
            if (!File.Exists(src)) return;
            string dst = SafePath(root, backup + "/" + relative);
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            // With overwrite false, an existing backup copy makes File.Copy throw rather than
            // replace it.
            File.Copy(src, dst, false);
        }
        internal static int DisableConflicts(string root, string backup)
        {
            // All nine zone files must exist and be non-empty before anything is moved.
            foreach (string z in Zones)
                foreach (string suffix in new[]{".s3d", "_obj.s3d", "_chr.s3d"})
                {
                    string f = SafePath(root, z + suffix);
                    if (!File.Exists(f) || new FileInfo(f).Length == 0)
                        throw new IOException("Classic zone repair is incomplete: " + z + suffix);
                }
            int moved = 0;
            foreach (string rel in new[]{"bazaar.eqg","lavastorm.eqg"})
            {
                string src = SafePath(root, rel);
                if (!File.Exists(src)) continue;
                string dst = SafePath(root, backup + "/" + rel);
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Move(src, dst); moved++;
            }
            // Counts only the files actually moved, from 0 to 2.
            return moved;
        }
    }
}
