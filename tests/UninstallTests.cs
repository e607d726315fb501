/*
 * Runs a copy of the built assembly as Uninstall.exe under Mono with a temporary HOME, so per-user
 * folders and the registry land in a scratch directory, and answers its dialogs by sending Return
 * key presses. It expects the launcher, client, install.json, both shortcuts and the registry
 * values file to be gone while Config and UserData remain. Uninstall.exe itself must vanish
 * shortly after the process exits.
 */
using System.Diagnostics;
using Xunit;

namespace DallaLia.Tests
{
    public class UninstallTests
    {
        [Fact]
        public void UninstallRemovesTheInstallButKeepsConfigAndUserData()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string Write(params string[] path)
            {
                var file = Path.Combine(path);
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                // The same content is written to every file, the registry's values.xml included.
                File.WriteAllText(file, "<values/>");
                return file;
            }

            var kept = new[] { Write(root, "Config", "settings.cfg"), Write(root, "UserData", "save.dat") };
            var removed = new[]
            {
                Write(root, "Launcher", "AlriteclessLauncher.exe"), Write(root, "Client", "data.pak"), Write(root, "install.json"),
                // Under Mono, ApplicationData is $HOME/.config, the desktop $HOME/Desktop and HKCU lies in $HOME/.mono.
                Write(home, ".config", "Microsoft", "Windows", "Start Menu", "Programs", "Alritecless", "Alritecless.lnk"),
                Write(home, "Desktop", "Alritecless.lnk"),
                Write(home, ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "uninstall", "grimoraless", "values.xml"),
            };
            var uninstaller = Path.Combine(root, "Uninstall.exe");
            File.Copy(typeof(InstallerForm).Assembly.Location, uninstaller);

            var start = new ProcessStartInfo("mono", "\"" + uninstaller + "\" --UNINSTALL") { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            // Without XDG_CONFIG_HOME, ApplicationData falls back to HOME/.config, matching the
            // shortcut path listed above.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // The test runs from tests/bin/<configuration>/net48; cmd.exe's stand-in lies in stubs/.
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
            // Putting stubs first on PATH makes its programs win over any others of the same name.
            start.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            using var process = Process.Start(start)!;
            // Return answers the question with its default, Yes, and then closes the success message.
            for (var i = 0; i < 60 && !process.WaitForExit(500); i++)
            {
                // Up to 60 rounds of 500 ms, about 30 seconds, with one key press each until the
                // process exits.
                using var key = Process.Start(new ProcessStartInfo("xdotool", "key Return") { UseShellExecute = false })!;
                key.WaitForExit();
            }

            Assert.True(process.HasExited);
            Assert.Equal(0, process.ExitCode);
            Assert.All(removed, file => Assert.False(File.Exists(file), file));
            Assert.All(kept, file => Assert.True(File.Exists(file), file));
            // cmd.exe deletes the exe two seconds after the process has exited.
            for (var i = 0; i < 20 && File.Exists(uninstaller); i++) Thread.Sleep(500);
            // Up to 20 polls of 500 ms, about 10 seconds, are allowed for the exe to disappear.
            Assert.False(File.Exists(uninstaller));
        }
    }
}
