/*
 * Describes a distribution: product, version and game version strings, a schema number and total
 * byte count, one launcher entry with path, size, SHA-256 and URL, and a list of files, each with
 * path, size and SHA-256.
 */
using System.Text.Json;

namespace DallaLia
{
    internal sealed class DistributionManifest
    {
        public int Schema { get; set; }
        public long TotalBytes { get; set; }

        public string Product { get; set; } = "";

        public string Version { get; set; } = "";

        public string GameVersion { get; set; } = "";

        /// <summary>
        /// New instances start with an empty launcher and file list rather than null.
        /// </summary>
        public ManifestLauncher Launcher { get; set; } = new ManifestLauncher();

        public List<ManifestFile> Files { get; set; } = new List<ManifestFile>();
    }

    internal sealed class ManifestLauncher
    {
        public string Path { get; set; } = "";

        public long Size { get; set; }

        public string Sha256 { get; set; } = "";

        public string Url { get; set; } = "";
    }

    internal sealed class ManifestFile
    {
        public string Path { get; set; } = "";

        public long Size { get; set; }

        public string Sha256 { get; set; } = "";
    }
}
