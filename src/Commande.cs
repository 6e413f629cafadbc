/*
 * Runs an external program without a window and captures its standard output and error. It returns
 * the exit code with both texts joined, or -1 with a message on a timeout or on any exception.
 */
using System.Diagnostics;

namespace BoostFacile;

/// <summary>Exécution de commandes système sans fenêtre.</summary>
internal static class Commande
{
    /// <summary>Lance une commande et retourne son code de sortie et sa sortie texte.</summary>
    public static (int Code, string Sortie) Lancer(string programme, string arguments, int attenteMs = 60000)
    {
        try
        {
            var psi = new ProcessStartInfo(programme, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var p = Process.Start(psi)!;
            // Both streams are drained asynchronously before waiting, so the child cannot block on
            // a full pipe while WaitForExit holds this thread.
            var outTask = p.StandardOutput.ReadToEndAsync();
            var errTask = p.StandardError.ReadToEndAsync();
            if (!p.WaitForExit(attenteMs)) { try { p.Kill(); } catch { } return (-1, "Délai dépassé"); }
            return (p.ExitCode, outTask.Result + errTask.Result);
        }
        catch (Exception ex) { return (-1, ex.Message); }
    }
}
