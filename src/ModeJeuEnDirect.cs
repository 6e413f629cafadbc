using System.Diagnostics;

namespace BoostFacile;

/// <summary>
/// Mode Jeu en direct : detecte quand un jeu demarre, monte sa priorite, met les
/// logiciels d'arriere-plan derriere et libere la memoire, puis remet tout en place
/// quand le jeu s'arrete.
/// </summary>
internal class ModeJeuEnDirect
{
    readonly System.Windows.Forms.Timer minuterie = new() { Interval = 4000 };
    readonly Dictionary<int, ProcessPriorityClass> abaisses = new();
    /// <summary>
    /// Replaced as a whole when the background scan finishes, never modified in place, so Verifier
    /// always reads a complete map.
    /// </summary>
    Dictionary<string, Jeu> exes = new(StringComparer.OrdinalIgnoreCase); // nom d'exe -> jeu

    public Jeu? JeuEnCours { get; private set; }
    int pidJeu;

    public event Action? Change;

    public ModeJeuEnDirect()
    {
        minuterie.Tick += (_, _) => Verifier();
    }

    public bool Actif => minuterie.Enabled;

    public void DefinirJeux(List<Jeu> jeux)
    {
        // Le scan des dossiers des jeux peut etre long : en arriere-plan.
        Task.Run(() =>
        {
            var d = new Dictionary<string, Jeu>(StringComparer.OrdinalIgnoreCase);
            foreach (var j in jeux)
            {
                // The main exe overwrites any earlier entry with the same name, while the extra
                // exes found by the scan only fill empty names.
                if (j.Exe != null) d[Path.GetFileNameWithoutExtension(j.Exe)] = j;
                foreach (var f in Detection.Exes(j.Dossier, 2))
                    d.TryAdd(Path.GetFileNameWithoutExtension(f), j);
            }
            return d;
        }).ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) exes = t.Result; },
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void Demarrer()
    {
        minuterie.Start();
        Verifier();
    }

    public void Arreter()
    {
        minuterie.Stop();
        Finir();
    }

    void Verifier()
    {
        // While a game is tracked, the only check is whether that same PID is still alive; other
        // games are not detected until it ends.
        if (JeuEnCours != null)
        {
            bool toujours;
            try { using var p = Process.GetProcessById(pidJeu); toujours = !p.HasExited; }
            catch { toujours = false; }
            if (!toujours) Finir();
            return;
        }

        foreach (var p in Process.GetProcesses())
        {
            using var _ = p;
            string nom;
            try { nom = p.ProcessName; }
            catch { continue; } // deja termine
            if (!exes.TryGetValue(nom, out var jeu)) continue;
            // The name must match and the path must also lie inside the game's folder, so a
            // different program with the same exe name is ignored.
            try { if (!(p.MainModule?.FileName ?? "").StartsWith(jeu.Dossier, StringComparison.OrdinalIgnoreCase)) continue; }
            catch { continue; } // pas nos droits sur ce jeu-la
            try
            {
                var pc = p.PriorityClass;
                // Only ordinary priorities are raised; Idle and RealTime are left untouched.
                if (pc is ProcessPriorityClass.Normal or ProcessPriorityClass.BelowNormal or ProcessPriorityClass.AboveNormal)
                    p.PriorityClass = ProcessPriorityClass.High;
            }
            catch { continue; }
            JeuEnCours = jeu;
            pidJeu = p.Id;
            AbaisserArrierePlan();
            Outils.LibererMemoire(); // le jeu vient de demarrer, on lui fait de la place
            Change?.Invoke();
            break;
        }
    }

    /// <summary>Les logiciels qui volent de la CPU pendant une partie passent derriere.</summary>
    static readonly string[] arrierePlan =
        "chrome msedge firefox opera brave vivaldi OneDrive Teams ms-teams Spotify Dropbox GoogleDriveFS steamwebhelper EpicWebHelper Widgets PhoneExperienceHost".Split(' ');

    void AbaisserArrierePlan()
    {
        foreach (var nom in arrierePlan)
            foreach (var p in Process.GetProcessesByName(nom)) using (p)
            {
                try
                {
                    // Only Normal processes are lowered and remembered, so Finir restores exactly
                    // those and never overrides a priority the user set.
                    if (p.PriorityClass != ProcessPriorityClass.Normal) continue;
                    abaisses[p.Id] = p.PriorityClass;
                    p.PriorityClass = ProcessPriorityClass.BelowNormal;
                }
                catch { }
            }
    }

    void Finir()
    {
        // A process that has exited, or whose PID has been reused, fails silently; it may get
        // Normal back.
        foreach (var (id, pc) in abaisses)
            try { using var p = Process.GetProcessById(id); p.PriorityClass = pc; }
            catch { }
        abaisses.Clear();
        var avait = JeuEnCours != null;
        JeuEnCours = null;
        pidJeu = 0;
        // Change fires only when a game actually stopped, not on an idle Arreter.
        if (avait) Change?.Invoke();
    }
}
