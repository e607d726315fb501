using System.Security.Cryptography;
using Microsoft.Win32;
using Xunit;

namespace DallaLia.Tests
{
    public class InstallTests
    {
        // The key that RegisterUninstaller writes and RunUninstaller deletes.
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Grimoraless";

        // One client file and the launcher, which lies at its own Url; returns the file:// base.
        private static Uri WriteDistribution(int schema = 1)
        {
            var dir = TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "Client"));
            File.WriteAllText(Path.Combine(dir, "Client", "data.pak"), "Client-Daten");
            File.WriteAllText(Path.Combine(dir, "launcher.bin"), "Launcher");
            // The sizes match the text written above: 12 bytes for "Client-Daten" and 8 for
            // "Launcher". The client hash is upper case and the launcher hash lower case, so both
            // cases of the comparison are used. totalBytes is not the sum of the files.
            File.WriteAllText(Path.Combine(dir, "manifest.json"), $@"{{ ""schema"": {schema}, ""version"": ""2.1.0"", ""totalBytes"": 5242880,
  ""launcher"": {{ ""path"": ""Launcher/AlriteclessLauncher.exe"", ""size"": 8, ""sha256"": ""{Sha256(dir, "launcher.bin")}"", ""url"": ""launcher.bin"" }},
  ""files"": [ {{ ""path"": ""Client/data.pak"", ""size"": 12, ""sha256"": ""{Sha256(dir, "Client/data.pak").ToUpperInvariant()}"" }} ] }}");
            // The trailing separator makes "manifest.json" and the relative paths resolve inside
            // dir rather than beside it.
            return new Uri(dir + Path.DirectorySeparatorChar);
        }

        private static string Sha256(string dir, string path)
        {
            using var sha = SHA256.Create();
            return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Path.Combine(dir, path)))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// A random name gives each call its own fresh folder.
        /// </summary>
        private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void InstallPutsEveryFileInTheRootAndRegistersTheUninstaller()
        {
            var baseUri = WriteDistribution();
            var root = TempDir();
            var reported = new ReportedBytes();
            try
            {
                InstallerForm.Install(baseUri, InstallerForm.LoadManifest(baseUri), root, reported);

                Assert.Equal("Client-Daten", File.ReadAllText(Path.Combine(root, "Client", "data.pak")));
                Assert.Equal("Launcher", File.ReadAllText(Path.Combine(root, "Launcher", "AlriteclessLauncher.exe")));
                Assert.Contains("\"Version\": \"2.1.0\"", File.ReadAllText(Path.Combine(root, "install.json")));
                Assert.Equal(File.ReadAllBytes(typeof(InstallerForm).Assembly.Location), File.ReadAllBytes(Path.Combine(root, "Uninstall.exe")));
                // 12 after data.pak, then 20 once the 8-byte launcher, which is appended last, has
                // been added.
                Assert.Equal(new long[] { 12, 20 }, reported);
                using var key = Registry.CurrentUser.OpenSubKey(UninstallKey);
                Assert.Equal("2.1.0", key?.GetValue("DisplayVersion"));
                // 5120 is the manifest's 5242880 bytes divided by 1024.
                Assert.Equal(5120, key?.GetValue("EstimatedSize"));
            }
            finally
            {
                // The false argument keeps the cleanup from throwing when the key was never
                // written.
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            }
        }

        [Fact]
        public void InstallRefusesCorruptFilesAndUnknownSchemas()
        {
            var baseUri = WriteDistribution();
            var manifest = InstallerForm.LoadManifest(baseUri);
            // One appended character makes the file 13 bytes against the listed 12, so the size
            // check fails.
            File.AppendAllText(Path.Combine(baseUri.LocalPath, "Client", "data.pak"), "!");
            var corrupt = Assert.Throws<InvalidDataException>(() => InstallerForm.Install(baseUri, manifest, TempDir(), new ReportedBytes()));
            Assert.Contains("Client/data.pak", corrupt.Message);

            // Schema 2 is rejected in LoadManifest already, before any download starts.
            Assert.Throws<InvalidDataException>(() => InstallerForm.LoadManifest(WriteDistribution(schema: 2)));
        }

        // Progress<T> posts its reports; this list takes them at once and in order.
        private sealed class ReportedBytes : List<long>, IProgress<long>
        {
            public void Report(long value) => Add(value);
        }
    }
}
