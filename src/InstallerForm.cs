/*
 * Installs the game client into a folder the player chooses and then lets them start the launcher
 * from it. The constructor builds the controls and wires their handlers. Browse proposes a new,
 * unused subfolder name. Install passes the folder to the engine and shows its progress. When the
 * install succeeds, the form stores the resolved path and enables the launcher button, which reads
 * that path.
 */
using System.Diagnostics;
using LastChaos.DistributionUi;
using LastChaos.Shared;
namespace LastChaos.Installer;
sealed class InstallerForm : Form
{
    const string PortalUrl = "https://game-portal.example";
    /// <summary>
    /// Stays null until an install finishes without throwing, so the launcher button has nothing to
    /// start before then.
    /// </summary>
    readonly InstallEngine engine; string? installedPath;
    readonly TextBox target = new(); readonly Button browse = new();
    readonly Label status = new(); readonly GraphiteProgressBar bar = new();
    readonly Button install = new(); readonly Button open = new();
    public InstallerForm(InstallEngine engine)
    {
        (this.engine, Text, Width, Height, StartPosition, BackColor, ForeColor, Font) =
            (engine, "Установка Last Chaos 2009", 690, 440, FormStartPosition.CenterScreen, Color.FromArgb(22, 25, 29), Color.White, new Font("Segoe UI", 10));
        Controls.Add(new Label { Text = "LAST CHAOS 2009", Font = new Font("Georgia", 28), ForeColor = Color.FromArgb(222, 230, 233), Left = 28, Top = 24, Width = 600, Height = 58 });
        Controls.Add(new Label { Text = "Версия " + engine.Version + " • Last Chaos", ForeColor = Color.FromArgb(121, 201, 210), Left = 32, Top = 86, Width = 600, Height = 28 });
        Controls.Add(new Label { Text = "Папка установки", Left = 32, Top = 132, Width = 260 });
        target.Left = 32; target.Top = 157; target.Width = 560;
        target.Text = engine.DefaultTarget;
        target.BackColor = Color.FromArgb(27, 31, 36); target.ForeColor = Color.White;
        target.BorderStyle = BorderStyle.FixedSingle;
        Controls.Add(target);
        browse.Text = "…"; browse.AccessibleName = "Выбрать папку";
        browse.SetBounds(598, 155, 48, 30);
        browse.Click += (_, _) =>
        {
            using var dialog = new FolderBrowserDialog { Description = "Выберите папку, внутри которой будет создана новая папка игры" };
            if (dialog.ShowDialog() != DialogResult.OK) return;
            const string folderName = "Last Chaos 2009";
            var candidate = Path.Combine(dialog.SelectedPath, folderName);
            // Adds a numbered suffix until neither a folder nor a file has the name. For example,
            // if "Last Chaos 2009" exists, the next tries are "Last Chaos 2009 (2)", then "(3)",
            // and so on.
            for (var n = 2; Directory.Exists(candidate) || File.Exists(candidate); n++)
                candidate = Path.Combine(dialog.SelectedPath, $"{folderName} ({n})");
            target.Text = candidate;
        };
        Controls.Add(browse);
        Controls.Add(new Label { Text = "Для установки потребуется 4 ГБ свободного места.", Left = 32, Top = 203, Width = 614, Height = 30 });
        Controls.Add(new Label { Text = "При сбое игра автоматически отправит отчёт на game-portal.example.", Left = 32, Top = 232, Width = 614, Height = 30 });
        // Only picks the initial message, and only once, when the form is built; the install
        // itself makes its own choice of source.
        status.Text = engine.FindLocalPackage() == null ? "Клиент будет загружен с game-portal.example." : "Архив найден рядом с установщиком.";
        status.Left = 32; status.Top = 269; status.Width = 610; status.Height = 34;
        Controls.Add(status);
        bar.Left = 32; bar.Top = 303; bar.Width = 614; bar.Height = 15;
        Controls.Add(bar);
        install.Text = "Установить";
        install.Left = 32; install.Top = 338; install.Width = 170; install.Height = 38;
        install.BackColor = Color.FromArgb(43, 76, 82); install.ForeColor = Color.White;
        install.Click += async (_, _) => await Install();
        Controls.Add(install);
        open.Text = "Открыть лаунчер";
        open.Left = 218; open.Top = 338; open.Width = 190; open.Height = 38;
        open.Enabled = false;
        open.Click += (_, _) =>
        {
            if (installedPath != null)
                Process.Start(new ProcessStartInfo(Path.Combine(installedPath, "Launcher.exe")) { WorkingDirectory = installedPath, UseShellExecute = true });
        };
        Controls.Add(open);
    }
    async Task Install()
    {
        // Locks the path inputs while the install runs; they are unlocked again only on failure.
        install.Enabled = false; target.Enabled = false; browse.Enabled = false;
        // Read once, so the same text is used both for the install and for the stored path.
        var chosen = target.Text;
        try
        {
            // Progress<T> captures the UI synchronization context, so this callback can update
            // controls safely.
            var progress = new Progress<InstallProgress>(p =>
            {
                status.Text = p.Message;
                // The maximum is at least 1, even when Total is 0, and Done is clamped into range.
                // For example, Done 120 with Total 100 gives a value of 100.
                bar.Maximum = Math.Max(1, p.Total);
                bar.Value = Math.Max(0, Math.Min(p.Done, bar.Maximum));
            });
            await engine.InstallAsync(chosen, PortalUrl, progress, default, false);
            // Resolving to a full path keeps Launcher.exe and its working directory independent of
            // the current directory.
            installedPath = Path.GetFullPath(chosen);
            open.Enabled = true;
            status.Text = "Игра установлена. Откройте лаунчер.";
        }
        catch (Exception ex)
        {
            // The launcher button stays disabled, and the inputs return so the player can retry.
            status.Text = "Установка не завершена: " + ex.Message;
            install.Enabled = true; target.Enabled = true; browse.Enabled = true;
        }
    }
}
