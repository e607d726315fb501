/*
 * Entry point that shows the install form, or runs the uninstall flow instead when any argument
 * equals --uninstall, ignoring case. Uninstall asks for confirmation and removes the shortcuts. It
 * then deletes the Launcher and Client folders and install.json beside the running executable.
 * After that it clears the uninstall registry key and schedules deletion of its own exe through
 * cmd.exe. If any of the three deletions fails, the registry entry and the exe stay so the
 * uninstall can be retried.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace DallaLia
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Applies the WinForms startup settings before any form or message box appears,
            // including the uninstall dialogs.
            ApplicationConfiguration.Initialize();

            if (args.Any(a => a.Equals("--uninstall", StringComparison.OrdinalIgnoreCase)))
            {
                RunUninstaller();
                return;
            }

            Application.Run(new InstallerForm());
        }

        private static void RunUninstaller()
        {
            // BaseDirectory normally ends with a separator; trimming it leaves a plain folder path
            // for Path.Combine.
            var root = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (MessageBox.Show("Alritecless wirklich deinstallieren?\n\nClient und Launcher werden entfernt. Deine Config- und UserData-Ordner bleiben als Sicherung erhalten.",
                    "Alritecless deinstallieren", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                ShortcutHelper.DeleteShortcuts();

                var launcher = Path.Combine(root, "Launcher");
                var client = Path.Combine(root, "Client");
                var locked = new List<string>();
                // Each removal is tried on its own, so one locked item does not stop the others;
                // failures are only collected by name.
                try { if (Directory.Exists(launcher)) Directory.Delete(launcher, true); } catch { locked.Add("Launcher"); }
                try { if (Directory.Exists(client)) Directory.Delete(client, true); } catch { locked.Add("Client"); }
                try { File.Delete(Path.Combine(root, "install.json")); } catch { locked.Add("install.json"); }
                // What is left keeps the registry entry and this exe, so the uninstall can be run again.
                if (locked.Count > 0) throw new IOException("Nicht alles ließ sich entfernen (" + string.Join(", ", locked) + "). Bitte Launcher und Spiel schließen und erneut deinstallieren.");

                // Passing false ignores a missing key, and any other registry error is swallowed
                // because the files are already gone.
                try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Grimoraless", false); } catch { }

                // A running exe cannot delete itself, so cmd waits about two seconds for this
                // process to exit and then force-deletes the file quietly.
                var self = Application.ExecutablePath ?? Path.Combine(root, "Uninstall.exe");
                var cmd = "/c timeout /t 2 /nobreak >nul & del /f /q \"" + self + "\"";
                Process.Start(new ProcessStartInfo("cmd.exe", cmd) { CreateNoWindow = true, UseShellExecute = false });

                MessageBox.Show("Alritecless wurde deinstalliert. Config und UserData wurden beibehalten.",
                    "Alritecless", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Deinstallation fehlgeschlagen: " + ex.Message, "Alritecless", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
