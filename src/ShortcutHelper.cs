/*
 * Handles per-user Windows integration. It creates Start Menu shortcuts and an optional desktop
 * shortcut through the WScript.Shell COM object, and it can remove them. It also writes an entry
 * under the current user's Uninstall registry key. Every path comes from the install root with the
 * fixed Launcher\AlriteclessLauncher.exe and Uninstall.exe names. Creation and deletion use the
 * same desktop path, so turning the option off removes an existing shortcut. Deletion helpers
 * swallow errors so cleanup continues past missing or locked items.
 */
using System.Runtime.InteropServices;

namespace DallaLia
{
    internal static class ShortcutHelper
    {
        private const string ProductName = "Alritecless";

        /// <summary>
        /// The launcher path is fixed to Launcher\AlriteclessLauncher.exe below the install root.
        /// </summary>
        public static void CreateShortcuts(string installRoot, bool desktopShortcut)
        {
            var launcher = Path.Combine(installRoot, "Launcher", "AlriteclessLauncher.exe");
            var programs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", ProductName);
            // The folder has to exist before Save writes .lnk files into it; CreateDirectory does
            // nothing when it already exists.
            Directory.CreateDirectory(programs);

            CreateShortcut(Path.Combine(programs, "Alritecless.lnk"), launcher, Path.GetDirectoryName(launcher)!, "Alritecless Launcher");
            // Passes --uninstall, the argument Program.Main checks to run the uninstall flow
            // instead of the installer form.
            CreateShortcut(Path.Combine(programs, "Alritecless deinstallieren.lnk"), Path.Combine(installRoot, "Uninstall.exe"), installRoot, "Alritecless deinstallieren", "--uninstall");

            var desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Alritecless.lnk");
            if (desktopShortcut) CreateShortcut(desktop, launcher, Path.GetDirectoryName(launcher)!, "Alritecless Launcher");
            else TryDelete(desktop);
        }

        public static void DeleteShortcuts()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", ProductName);
            try { if (Directory.Exists(folder)) Directory.Delete(folder, true); } catch { }
            TryDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Alritecless.lnk"));
        }

        private static void CreateShortcut(string path, string target, string workingDirectory, string description, string arguments = "")
        {
            // The ProgID lookup yields null when the COM class is not registered, which is turned
            // into an error here.
            var type = Type.GetTypeFromProgID("WScript.Shell") ?? throw new InvalidOperationException("Windows Script Host ist nicht verfügbar.");
            dynamic shell = Activator.CreateInstance(type)!;
            // Late binding through dynamic sets the shortcut properties without a compiled interop
            // assembly.
            dynamic shortcut = shell.CreateShortcut(path);
            try
            {
                shortcut.TargetPath = target;
                shortcut.WorkingDirectory = workingDirectory;
                shortcut.Description = description;
                shortcut.Arguments = arguments;
                // The ",0" suffix picks the first icon embedded in the target executable.
                shortcut.IconLocation = target + ",0";
                shortcut.Save();
            }
            finally
            {
                // Releases both COM references immediately instead of at finalization; release
                // errors are ignored.
                try { Marshal.FinalReleaseComObject(shortcut); } catch { }
                try { Marshal.FinalReleaseComObject(shell); } catch { }
            }
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        public static void RegisterUninstaller(string installRoot, string version, long installedBytes)
        {
            // CreateSubKey opens an existing key, so a repeat install overwrites the values; the
            // key name matches the one RunUninstaller deletes.
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Grimoraless", true);
            if (key == null) return;
            var launcher = Path.Combine(installRoot, "Launcher", "AlriteclessLauncher.exe");
            var uninstaller = Path.Combine(installRoot, "Uninstall.exe");
            key.SetValue("DisplayName", ProductName);
            key.SetValue("DisplayVersion", version);
            key.SetValue("Publisher", "Alritec");
            key.SetValue("InstallLocation", installRoot);
            key.SetValue("DisplayIcon", launcher);
            key.SetValue("UninstallString", "\"" + uninstaller + "\" --uninstall");
            // EstimatedSize is in kilobytes as a DWORD, clamped to 1..int.MaxValue: 5,242,880
            // bytes gives 5120, and 0 bytes still gives 1.
            key.SetValue("EstimatedSize", (int)Math.Min(int.MaxValue, Math.Max(1, installedBytes / 1024)), Microsoft.Win32.RegistryValueKind.DWord);
            // Setting NoModify and NoRepair to 1 leaves only the uninstall action for this entry
            // in the Windows list.
            key.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
