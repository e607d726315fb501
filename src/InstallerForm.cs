/*
 * Downloads a distribution into a chosen folder through a small dialog. When the form is first
 * shown, LoadManifest fetches and checks manifest.json from the configured base URI off the UI
 * thread, and the install button is enabled only once that succeeds. A click then runs Install on
 * a worker thread, which downloads each listed file and the launcher, checks size and SHA-256, and
 * reports cumulative bytes. Afterwards Install writes install.json, copies this executable as
 * Uninstall.exe and registers it, and shortcuts are created back on the UI thread. The manifest
 * field is the state the two handlers share.
 */
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace DallaLia
{
    internal sealed class InstallerForm : Form
    {
        private readonly Uri baseUri = new Uri(ConfigurationManager.AppSettings["DistributionUrl"] ?? "http://localhost:8080/");
        private readonly Label productLabel = new Label { Location = new Point(24, 24), AutoSize = true, Font = new Font("Segoe UI", 20f, FontStyle.Bold) };
        private readonly Label versionLabel = new Label { Location = new Point(28, 72), AutoSize = true };
        private readonly TextBox folderBox = new TextBox { Location = new Point(24, 48), Width = 460 };
        private readonly Button browseButton = new Button { Location = new Point(494, 46), Width = 120, Text = "Durchsuchen …" };
        private readonly CheckBox desktopCheck = new CheckBox { Location = new Point(24, 84), AutoSize = true, Checked = true, Text = "Desktop-Verknüpfung erstellen" };
        private readonly ProgressBar progressBar = new ProgressBar { Location = new Point(24, 130), Width = 590 };
        private readonly Label statusLabel = new Label { Location = new Point(24, 162), Width = 590, Height = 40, Text = "Lade Manifest …" };
        private readonly Button installButton = new Button { Location = new Point(494, 210), Width = 120, Text = "Installieren", Enabled = false };
        /// <summary>
        /// Null until OnShown has loaded it; the install button stays disabled until then, which is
        /// what lets InstallClicked dereference it with the null-forgiving operator.
        /// </summary>
        private DistributionManifest? manifest;

        public InstallerForm()
        {
            Text = "Setup";
            ClientSize = new Size(640, 350);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var hero = new SetupHeroPanel { Dock = DockStyle.Top, Height = 110 };
            var body = new SetupGradientPanel { Dock = DockStyle.Fill };
            var folderLabel = new Label { Location = new Point(24, 24), AutoSize = true, Text = "Installationsordner:" };
            hero.Controls.AddRange(new Control[] { productLabel, versionLabel });
            body.Controls.AddRange(new Control[] { folderLabel, folderBox, browseButton, desktopCheck, progressBar, statusLabel, installButton });
            foreach (var label in new Control[] { productLabel, versionLabel, folderLabel, desktopCheck, statusLabel })
            {
                label.BackColor = Color.Transparent;
                label.ForeColor = Color.WhiteSmoke;
            }
            // The Fill panel is added first so that the Top panel is docked before it.
            Controls.Add(body);
            Controls.Add(hero);

            browseButton.Click += (s, e) =>
            {
                using var dialog = new FolderBrowserDialog { SelectedPath = folderBox.Text };
                if (dialog.ShowDialog(this) == DialogResult.OK) folderBox.Text = dialog.SelectedPath;
            };
            installButton.Click += InstallClicked;
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                // The download and parse run on a thread-pool thread; the rest of the method
                // resumes on the UI thread, where the labels and button may be set. On any failure
                // only the message is shown and the install button stays disabled.
                var loaded = await Task.Run(() => LoadManifest(baseUri));
                manifest = loaded;
                Text = loaded.Product + " Setup";
                productLabel.Text = loaded.Product;
                versionLabel.Text = "Version " + loaded.Version + "  ·  Spielversion " + loaded.GameVersion;
                // The suggested folder lies under the user's LocalApplicationData\Programs and is
                // named after the product; the user may change it before installing.
                folderBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", loaded.Product);
                statusLabel.Text = "Bereit zur Installation.";
                installButton.Enabled = true;
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Manifest konnte nicht geladen werden: " + ex.Message;
            }
        }

        private async void InstallClicked(object? sender, EventArgs e)
        {
            var root = folderBox.Text.Trim();
            if (root.Length == 0)
            {
                MessageBox.Show("Bitte einen Installationsordner wählen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var installing = manifest!;
            // Disabling the inputs keeps a second click or a changed folder from interfering while
            // Install runs; they are enabled again only on failure, as success closes the form.
            SetControlsEnabled(false);
            statusLabel.Text = "Installiere …";
            // Progress is shown in percent of TotalBytes, as the bar holds only int values.
            var progress = new Progress<long>(bytes => progressBar.Value = (int)Math.Min(100, bytes * 100 / Math.Max(1, installing.TotalBytes)));
            // The Progress object above is created on the UI thread, so its callback sets the bar
            // there even though Install reports from the worker. Example: 250 of 1000 total bytes
            // gives 25; Math.Max keeps a TotalBytes of 0 from dividing by zero, and Math.Min holds
            // the value at 100 when the files add up to more than TotalBytes.
            try
            {
                // Any exception from Install, including a size or checksum mismatch, lands in the
                // outer catch below.
                await Task.Run(() => Install(baseUri, installing, root, progress));

                // Shortcuts need COM; where they fail, the installed files still count.
                try { ShortcutHelper.CreateShortcuts(root, desktopCheck.Checked); }
                catch (Exception ex)
                {
                    MessageBox.Show("Die Verknüpfungen konnten nicht erstellt werden: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                MessageBox.Show(installing.Product + " wurde installiert.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Installation fehlgeschlagen.";
                MessageBox.Show("Installation fehlgeschlagen: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetControlsEnabled(true);
            }
        }

        private void SetControlsEnabled(bool enabled)
        {
            foreach (var control in new Control[] { folderBox, browseButton, desktopCheck, installButton }) control.Enabled = enabled;
        }

        /// <summary>
        /// WebClient accepts both http and file URIs, which is how the tests feed it a local
        /// folder. Property names match case-insensitively, so lower camel keys such as
        /// "totalBytes" bind. A JSON null is reported as empty, and any schema other than 1 is
        /// refused before anything is downloaded.
        /// </summary>
        internal static DistributionManifest LoadManifest(Uri baseUri)
        {
            using var web = new WebClient();
            var json = web.DownloadString(new Uri(baseUri, "manifest.json"));
            var loaded = JsonSerializer.Deserialize<DistributionManifest>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                         ?? throw new InvalidDataException("Das Manifest ist leer.");
            if (loaded.Schema != 1) throw new InvalidDataException("Unbekanntes Manifest-Schema " + loaded.Schema + ".");
            return loaded;
        }

        internal static void Install(Uri baseUri, DistributionManifest manifest, string root, IProgress<long> progress)
        {
            // The launcher is listed apart from Files and may lie at its own Url.
            var downloads = manifest.Files.Select(f => (f.Path, f.Size, f.Sha256, Url: new Uri(baseUri, f.Path)))
                .Append((manifest.Launcher.Path, manifest.Launcher.Size, manifest.Launcher.Sha256, Url: new Uri(baseUri, manifest.Launcher.Url)));
            // done accumulates the Size of each checked file, so reports are cumulative: sizes 12
            // then 8 yield 12 and then 20.
            long done = 0;
            using var web = new WebClient();
            foreach (var (path, size, sha256, url) in downloads)
            {
                // Each path is relative to the install root; its parent folders are created first
                // because the download writes only the file itself.
                var target = Path.Combine(root, path);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                web.DownloadFile(url, target);
                // The length is compared before hashing, so a wrong size fails without reading the
                // file. Case is ignored because Sha256Hex yields upper-case hex while the manifest
                // may list either case. A mismatch stops the loop, so later files are not fetched
                // and nothing is reported for the failed one.
                if (new FileInfo(target).Length != size || !Sha256Hex(target).Equals(sha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Die Datei " + path + " ist beschädigt (Größe oder SHA-256 stimmt nicht).");
                }
                progress.Report(done += size);
            }

            // Written only after every file has passed its check. Default serializer options keep
            // the C# property names, so the file holds "Version" rather than "version".
            File.WriteAllText(Path.Combine(root, "install.json"), JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }));
            // The shortcut and the registry entry point at Uninstall.exe, which is this installer run with --uninstall.
            File.Copy(typeof(InstallerForm).Assembly.Location, Path.Combine(root, "Uninstall.exe"), true);
            // Registration is the last step, taken only once all files and Uninstall.exe are in
            // place.
            ShortcutHelper.RegisterUninstaller(root, manifest.Version, manifest.TotalBytes);
        }

        private static string Sha256Hex(string path)
        {
            using var sha = SHA256.Create();
            using var stream = File.OpenRead(path);
            // BitConverter gives pairs such as "A1-0F"; removing the dashes leaves 64 upper-case
            // hex characters.
            return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
        }
    }
}
