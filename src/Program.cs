namespace BoostFacile;

/// <summary>Point d'entrée de l'application.</summary>
internal static class Program
{
    private const string NomMutex = "BoostFacile-unique";
    private const string NomSignal = "BoostFacile-montrer";

    [STAThread]
    private static void Main(string[] args)
    {
        // The mutex is held for the whole of Main, and the using releases it on exit; only the
        // first process gets premiere set to true.
        using var mutex = new Mutex(true, NomMutex, out bool premiere);
        if (!premiere)
        {
            // Une instance tourne déjà : on lui demande de s'afficher.
            try
            {
                using var existant = EventWaitHandle.OpenExisting(NomSignal);
                existant.Set();
            }
            catch
            {
                // Instance sans signal (ou en train de se fermer) : on repart simplement.
            }
            return;
        }

        // Auto-reset means each Set wakes the listener once.
        using var signal = new EventWaitHandle(false, EventResetMode.AutoReset, NomSignal);

        ApplicationConfiguration.Initialize();
        bool demarreCache = args.Any(a => a.Equals("/cache", StringComparison.OrdinalIgnoreCase));

        var fenetre = new FenetrePrincipale(demarreCache);

        // Attente du signal dans un fil d'arrière-plan, pour ne pas bloquer l'interface.
        var ecoute = new Thread(() =>
        {
            // Montrer must run on the UI thread, hence BeginInvoke; once the window is disposed,
            // the call throws and the loop ends. Before its handle exists, the call throws too and
            // that signal is dropped.
            while (signal.WaitOne())
            {
                try { fenetre.BeginInvoke(new Action(fenetre.Montrer)); }
                catch { if (fenetre.IsDisposed) break; }   // fenêtre fermée
            }
        }) { IsBackground = true };
        ecoute.Start();

        Application.Run(fenetre);
    }
}
