// Stand-in for the game's own Launcher.exe, which can't be had here. Built with Mono's mcs, it only
// writes into its working directory that it started, and where.
class Launcher
{
    static void Main() => System.IO.File.WriteAllText("launcher-started.txt", "Launcher started in " + System.Environment.CurrentDirectory);
}
