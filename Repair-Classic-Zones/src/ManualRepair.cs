/*
 * Checks that the program sits beside the game executable and that no game process is running. It
 * then hashes each listed zone file and compares it with its expected SHA-256, moves conflicting
 * files into a new backup folder, and reports the outcome in a message box. Any exception stops
 * the run, shows its message and sets exit code 1.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using TortaZo;
using System.Windows.Forms;

internal class ManualRepair
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        try
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            if (!File.Exists(Path.Combine(root, "eqgame.exe"))) throw new IOException("Extract the manual patch into your RoF2 game folder, then run Repair-Classic-Zones.exe from that folder, alongside eqgame.exe.");
            ZoneRepair.RequireClosedGame();
            foreach (string[] expected in ZoneHashes.Files)
            {
                string p = ZoneRepair.SafePath(root, expected[0]);
                using (var sha = SHA256.Create())
                using (var s = File.OpenRead(p))
                {
                    // BitConverter gives uppercase hex with dashes, so the dashes are stripped and
                    // the text lowercased to match the stored digests; a missing file already
                    // failed in File.OpenRead.
                    string h = BitConverter.ToString(sha.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
                    if (h != expected[1]) throw new IOException("Missing or incorrect classic zone file: " + expected[0] + ". Extract the entire current manual patch first.");
                }
            }
            // The game is checked again because it could have been started during hashing, and
            // files are moved only after this check.
            ZoneRepair.RequireClosedGame();
            // The random eight-character suffix keeps two runs in the same second from sharing a
            // backup folder.
            string backup = "NorvoNex-Backups/Zone-Repair-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int disabled = ZoneRepair.DisableConflicts(root, backup);
            MessageBox.Show("Bazaar, Lavastorm and East Commonlands files verified.\n\n" + (disabled > 0 ? disabled + " conflicting file(s) preserved in:\n" + Path.Combine(root, backup) : "No conflicting zone files found; no changes needed.") + "\n\nYou can now start EverQuest. If already stuck below the world, ask a GM to move you.", "EQ Dream — Zone Repair Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "EQ Dream — Zone Repair Stopped", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Environment.ExitCode = 1;
        }
    }
}
