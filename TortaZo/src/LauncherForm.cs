/*
 * Brings a game folder in line with a downloaded JSON manifest and starts the client. Patch
 * refuses while the game runs and checks every listed path first. It then fetches only the files
 * whose size or SHA-256 differ, verifying each download before the old copy is moved into a
 * per-run backup folder. Finally it rewrites eqhost.txt when its text differs and moves
 * conflicting files aside into that same backup folder. The form only wires two buttons to Patch
 * and Play and shows their result or exception message.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace TortaZo
{
    internal sealed class LauncherForm : Form
    {
        readonly string root = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Shows Patch's summary or any exception message; it is added first so it fills the space
        /// the two bottom-docked buttons leave.
        /// </summary>
        readonly Label status = new Label { Dock = DockStyle.Fill, Padding = new Padding(8), Text = "Press Patch / Repair to check the game files, then Play." };

        internal LauncherForm()
        {
            Text = "EQ Dream — Launcher";
            ClientSize = new System.Drawing.Size(460, 220);
            var patch = new Button { Text = "Patch / Repair", Dock = DockStyle.Bottom, Height = 36 };
            var play = new Button { Text = "Play", Dock = DockStyle.Bottom, Height = 36 };
            patch.Click += delegate
            {
                try { status.Text = Patch(root, ConfigurationManager.AppSettings["ManifestUrl"]); }
                catch (Exception ex) { status.Text = ex.Message; }
            };
            play.Click += delegate
            {
                try { Play(root); }
                catch (Exception ex) { status.Text = ex.Message; }
            };
            Controls.Add(status);
            Controls.Add(patch);
            Controls.Add(play);
        }

        /// <summary>
        /// Returns the started process so a caller can wait on it; the client runs with the game
        /// folder as its working directory.
        /// </summary>
        internal static Process Play(string root)
        {
            // patchme starts the client without its own patcher.
            return Process.Start(new ProcessStartInfo(Path.Combine(root, "eqgame.exe"), "patchme") { WorkingDirectory = root, UseShellExecute = false });
        }

        internal static string Patch(string root, string manifestUrl)
        {
            ZoneRepair.RequireClosedGame();
            using (var web = new WebClient())
            {
                PatchManifest manifest = new JavaScriptSerializer().Deserialize<PatchManifest>(web.DownloadString(manifestUrl));
                // Every path is checked before anything is written.
                foreach (PatchFile file in manifest.files) ZoneRepair.SafePath(root, file.path);
                // The backup folder is relative to root: a UTC timestamp plus eight hex characters
                // of a new GUID, so two runs in the same second still get separate folders.
                string backup = "NorvoNex-Backups/Patch-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                int fetched = 0;
                foreach (PatchFile file in manifest.files)
                {
                    string target = ZoneRepair.SafePath(root, file.path);
                    // Skips files that already match; the cheap length test runs first, so a file
                    // is read and hashed only when its size agrees.
                    if (File.Exists(target) && new FileInfo(target).Length == file.size && Sha256(File.ReadAllBytes(target)) == file.sha256) continue;
                    // The URL is plain concatenation, so base_url must end with a separator.
                    byte[] data = web.DownloadData(manifest.base_url + file.path);
                    // Checked before Preserve and the write, so a bad download leaves the existing
                    // file as it was; files written earlier in the loop stay written.
                    if (Sha256(data) != file.sha256) throw new IOException("Downloaded file failed its check and was not installed: " + file.path);
                    ZoneRepair.Preserve(root, file.path, backup);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, data);
                    fetched++;
                }
                // The client reads its login server from eqhost.txt.
                string host = "[Registration Servers]\r\n{\r\n\"" + manifest.login_server + "\"\r\n}\r\n[Login Servers]\r\n{\r\n\"" + manifest.login_server + "\"\r\n}\r\n";
                string hostFile = ZoneRepair.SafePath(root, "eqhost.txt");
                // Rewriting only on a difference keeps a rerun from backing up and rewriting an
                // unchanged file.
                if (!File.Exists(hostFile) || File.ReadAllText(hostFile) != host)
                {
                    ZoneRepair.Preserve(root, "eqhost.txt", backup);
                    File.WriteAllText(hostFile, host);
                }
                int disabled = ZoneRepair.DisableConflicts(root, backup);
                string kept = Path.Combine(root, backup);
                return "Version " + manifest.version + ": " + fetched + " file(s) fetched, " + disabled + " conflicting file(s) moved aside."
                    + (Directory.Exists(kept) ? "\nOld copies kept in: " + kept : "\nNo files replaced.");
            }
        }

        static string Sha256(byte[] data)
        {
            // Lower-case hex without dashes, 64 characters, to match the manifest's sha256
            // strings, which are compared as exact strings.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }
    }
}
