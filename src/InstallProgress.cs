/*
 * Immutable progress report pairing a status message with done and total counts.
 */
namespace LastChaos.Shared;
sealed class InstallProgress
{
    public InstallProgress(string message, int done, int total) => (Message, Done, Total) = (message, done, total);
    public string Message { get; }
    public int Done { get; }
    public int Total { get; }
}
