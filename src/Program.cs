/*
 * Runs the installer form with a new engine until it closes.
 */
using LastChaos.Shared;
namespace LastChaos.Installer;
static class Program
{
    [STAThread]
    static void Main() => Application.Run(new InstallerForm(new InstallEngine()));
}
