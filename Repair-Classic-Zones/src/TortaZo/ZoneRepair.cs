/*
 * Keeps every file operation inside the game folder and refuses to run while the game is open.
 * Relative paths are resolved only under that folder, and linked entries are rejected. The classic
 * zone archives must be present and non-empty before two conflicting files are moved into a backup
 * subfolder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TortaZo
{
    internal static class ZoneRepair
    {
        internal static readonly string[] Zones = { "bazaar", "lavastorm", "ecommons" };
        internal static void RequireClosedGame()
        {
            // The body throws on the first match, so any running process with this name aborts the
            // caller.
            foreach (Process process in Process.GetProcessesByName("eqgame"))
            {
                process.Dispose();
                throw new IOException("Fully close all EverQuest windows before using Patch / Repair.");
            }
        }
        internal static string SafePath(string root, string relative)
        {
            string prefix = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Rooted paths and any path containing a colon are rejected before resolving, so
            // drive-qualified forms never reach the prefix check.
            if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.Contains(":")) throw new IOException("Unsafe patch path.");
            string full = Path.GetFullPath(Path.Combine(prefix, relative.Replace('/', Path.DirectorySeparatorChar)));
            // The prefix ends with a separator, so a sibling folder such as Game2 cannot pass as
            // inside Game.
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) throw new IOException("Patch path is outside the game folder.");
            // Walks from the target up to the root and fails if any existing level is a reparse
            // point; levels that do not exist yet are skipped.
            for (string current = full; current != null; current = Path.GetDirectoryName(current))
            {
                if ((File.Exists(current) || Directory.Exists(current)) && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0) throw new IOException("Please use a regular game folder without linked folders or files.");
                if (current.TrimEnd(Path.DirectorySeparatorChar).Equals(prefix.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)) break;
            }
            return full;
        }
        internal static void Preserve(string root, string relative, string backup)
        {
            string p = SafePath(root, relative); if (!File.Exists(p)) return;
            string b = SafePath(root, backup + "/" + relative); Directory.CreateDirectory(Path.GetDirectoryName(b)); File.Copy(p, b, false);
        }
        internal static int DisableConflicts(string root, string backup)
        {
            // All nine archives must exist and be non-empty before anything moves, so a partial
            // extraction changes nothing.
            foreach (string zone in Zones) foreach (string suffix in new[] { ".s3d", "_obj.s3d", "_chr.s3d" }) { string p = SafePath(root, zone + suffix); if (!File.Exists(p) || new FileInfo(p).Length == 0) throw new IOException("Classic zone repair is incomplete: " + zone + suffix); }
            int disabled = 0;
            foreach (string conflict in new[] { "bazaar.eqg", "lavastorm.eqg" })
            { string p = SafePath(root, conflict); if (File.Exists(p)) { string b = SafePath(root, backup + "/" + conflict); Directory.CreateDirectory(Path.GetDirectoryName(b)); File.Move(p, b); disabled++; } }
            return disabled;
        }
    }
}
