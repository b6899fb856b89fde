/*
 * Installs client.zip into a folder: the archive beside the installer, else one downloaded from the
 * portal (PORTAL_URL, when set, replaces its address) into a temporary file. The work runs off the
 * UI thread, so every progress report reaches the form before the install's end.
 */
using System.IO.Compression;
using System.Net.Http;
namespace LastChaos.Shared;
sealed class InstallEngine
{
    public string Version => GetType().Assembly.GetName().Version.ToString();
    public string DefaultTarget => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Last Chaos 2009");
    public string? FindLocalPackage()
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.zip");
        return File.Exists(path) ? path : null;
    }
    public Task InstallAsync(string target, string portalUrl, IProgress<InstallProgress> progress, CancellationToken cancellationToken, bool forceDownload) => Task.Run(async () =>
    {
        Directory.CreateDirectory(target);
        var package = forceDownload ? null : FindLocalPackage();
        var download = package == null ? Path.GetTempFileName() : null;
        try
        {
            if (download != null)
            {
                using var http = new HttpClient();
                using var response = await http.GetAsync((Environment.GetEnvironmentVariable("PORTAL_URL") ?? portalUrl) + "/client.zip", HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                response.EnsureSuccessStatusCode();
                var total = (int)(response.Content.Headers.ContentLength / 1024 ?? 0);
                using var input = await response.Content.ReadAsStreamAsync();
                using var output = File.Create(download);
                var buffer = new byte[81920];
                long done = 0;
                for (int read; (read = await input.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0;)
                {
                    await output.WriteAsync(buffer, 0, read, cancellationToken);
                    // One report a MiB, so that the reports leave the form time to repaint.
                    if ((done += read) >> 20 != (done - read) >> 20)
                        progress.Report(new InstallProgress($"Загрузка клиента: {done / 1024} из {total} КБ", (int)(done / 1024), total));
                }
            }
            using var archive = ZipFile.OpenRead(download ?? package);
            var entries = archive.Entries;
            for (var i = 0; i < entries.Count; i++)
            {
                var path = Path.Combine(target, entries[i].FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (entries[i].Name != "") entries[i].ExtractToFile(path, true);
                progress.Report(new InstallProgress($"Распаковка файлов: {i + 1} из {entries.Count}", i + 1, entries.Count));
            }
        }
        finally
        {
            if (download != null) File.Delete(download);
        }
    }, cancellationToken);
}
