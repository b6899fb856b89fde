/*
 * Drives InstallerForm with the real InstallEngine and reads its controls from private fields by
 * reflection. Each test gets its own temporary folder. Dispose removes any client.zip left beside
 * the test binaries, since the engine would install from it. Install pumps the message loop on the
 * test thread until the form leaves its busy state.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LastChaos.Installer;
using LastChaos.Shared;
using Xunit;

public sealed class InstallerFormTests : IDisposable
{
    static readonly string Beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.zip");
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose() => File.Delete(Beside);

    /// <summary>
    /// A renamed form field makes GetField return null, and the ! turns that into a
    /// NullReferenceException.
    /// </summary>
    static T Get<T>(InstallerForm form, string field) => (T)typeof(InstallerForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

    // client.zip holding the launcher stand-in, built with mcs, and one data file.
    static string Package()
    {
        // The zip is written beside this folder rather than inside it, so it does not pack itself.
        var client = Directory.CreateDirectory(Path.GetTempPath() + Path.GetRandomFileName()).FullName;
        // WaitForExit makes sure Launcher.exe exists before zipping; the path assumes the binaries
        // sit four levels below the folder holding stubs.
        Process.Start("mcs", $"-out:{client}/Launcher.exe {AppDomain.CurrentDomain.BaseDirectory}/../../../../stubs/Launcher.cs").WaitForExit();
        File.WriteAllText(client + "/data.txt", "data");
        ZipFile.CreateFromDirectory(client, client + ".zip");
        return client + ".zip";
    }

    // Shows the form with the real engine, clicks Install for the folder and pumps events until the
    // install ends, then once more for any report still queued.
    static InstallerForm Install(string folder)
    {
        // Set before the form exists, so callbacks posted to the current context run through the
        // loop that DoEvents pumps.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var form = new InstallerForm(new InstallEngine());
        form.Show();
        Get<TextBox>(form, "target").Text = folder;
        Get<Button>(form, "install").PerformClick();
        // Success enables open and failure re-enables install; the 30 seconds cap ends the loop if
        // neither happens.
        for (var end = DateTime.Now.AddSeconds(30); !Get<Button>(form, "install").Enabled && !Get<Button>(form, "open").Enabled && DateTime.Now < end;)
            Application.DoEvents();
        Application.DoEvents();
        return form;
    }

    [Theory, InlineData(true), InlineData(false)]
    public void StartShowsVersionFolderAndSource(bool beside)
    {
        // An empty file is enough, because the engine's lookup only checks that the file exists.
        if (beside) File.WriteAllText(Beside, "");
        using var form = new InstallerForm(new InstallEngine());
        Assert.Contains(form.Controls.Cast<Control>(), c => c.Text == $"Версия {typeof(InstallEngine).Assembly.GetName().Version} • Last Chaos");
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Last Chaos 2009"), Get<TextBox>(form, "target").Text);
        Assert.Equal(beside ? "Архив найден рядом с установщиком." : "Клиент будет загружен с game-portal.example.", Get<Label>(form, "status").Text);
    }

    [Fact]
    public void InstallsFromArchiveBesideAndOpensLauncher()
    {
        File.Copy(Package(), Beside);
        // The old contents show that extraction overwrites existing files.
        File.WriteAllText(Directory.CreateDirectory(folder).FullName + "/data.txt", "old");
        using var form = Install(folder);
        Assert.Equal("data", File.ReadAllText(folder + "/data.txt"));
        Assert.Equal("Игра установлена. Откройте лаунчер.", Get<Label>(form, "status").Text);
        Get<Button>(form, "open").PerformClick();
        var started = folder + "/launcher-started.txt";
        // Polls up to 100 times 100 ms, ten seconds in all, for the launcher process to write its
        // file.
        for (var i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
        Assert.Equal("Launcher started in " + folder, File.ReadAllText(started));
    }

    [Fact]
    public void InstallsByDownloadFromPortalUrl()
    {
        // Port 0 lets the system pick a free port, which is released again so HttpListener can
        // bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var package = File.ReadAllBytes(Package());
        listener.GetContextAsync().ContinueWith(t =>
        {
            t.Result.Response.StatusCode = t.Result.Request.Url.AbsolutePath == "/client.zip" ? 200 : 404;
            t.Result.Response.Close(package, false);
        });
        // The trailing slash is removed because the engine appends /client.zip to the address.
        Environment.SetEnvironmentVariable("PORTAL_URL", url.TrimEnd('/'));
        using var form = Install(folder);
        Environment.SetEnvironmentVariable("PORTAL_URL", null);
        Assert.True(File.Exists(folder + "/Launcher.exe"));
        Assert.True(Get<Button>(form, "open").Enabled);
        var bar = Get<ProgressBar>(form, "bar");
        Assert.Equal(bar.Maximum, bar.Value);
    }

    [Fact]
    public void FailedInstallLetsThePlayerRetry()
    {
        // Directory.CreateDirectory throws on an empty path, so the install fails at once.
        using var form = Install("");
        Assert.StartsWith("Установка не завершена:", Get<Label>(form, "status").Text);
        Assert.True(Get<TextBox>(form, "target").Enabled && Get<Button>(form, "browse").Enabled && Get<Button>(form, "install").Enabled);
        Assert.False(Get<Button>(form, "open").Enabled);
    }
}
