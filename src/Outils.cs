/*
 * Reads hardware and system details from the registry and kernel32, and runs maintenance actions
 * that each return a French status line for display. Registry access goes through Registre.Lire
 * and Registre.SousCles, and command-line tools run through Commande.Lancer. OccupationProcesseur
 * keeps the previous counter sample in static fields. Its first call therefore measures since
 * boot, and each later call measures the interval since the previous one. Failures inside the
 * cleanup loops are swallowed per item so one locked file or process never stops the rest.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace BoostFacile;

/// <summary>Outils de diagnostic et de maintenance.</summary>
internal static class Outils
{
    [DllImport("kernel32.dll")] private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX m);
    [DllImport("kernel32.dll")] private static extern bool GetSystemTimes(out long idle, out long kernel, out long user);
    [DllImport("psapi.dll")] private static extern bool EmptyWorkingSet(nint h);

    /// <summary>
    /// Field order and types follow the Win32 MEMORYSTATUSEX layout; dwLength must hold the struct
    /// size before the call.
    /// </summary>
    private struct MEMORYSTATUSEX
    {
        public uint dwLength, dwMemoryLoad;
        public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
                     ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
    }

    /// <summary>
    /// Reads the name of processor 0, trimmed, and falls back to "Inconnu" when the value is
    /// missing or not a string.
    /// </summary>
    public static string Processeur() =>
        (Registre.Lire("HKLM", @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString") as string)?.Trim()
        ?? "Inconnu";

    /// <summary>Nom du GPU : on ignore les pilotes Microsoft et virtuels qui se retrouvent dans la classe.</summary>
    public static string CarteGraphique()
    {
        // Each subkey of this class key holds one driver entry. Identical names collapse to one,
        // so two cards of the same model appear once and distinct ones are joined with " + ".
        var noms = Registre.SousCles("HKLM", @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}")
            .Select(s => Registre.Lire("HKLM", @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\" + s, "DriverDesc") as string)
            .Where(n => !string.IsNullOrEmpty(n) && !n.Contains("Microsoft", StringComparison.OrdinalIgnoreCase)
                        && !n.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
            .Distinct().ToList();
        return noms.Count > 0 ? string.Join(" + ", noms) : "Inconnue";
    }

    /// <summary>Mémoire physique : (Go, pourcentage utilisé).</summary>
    public static (double Go, int Pourcent) Memoire()
    {
        var m = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        GlobalMemoryStatusEx(ref m);
        // Total bytes divided by 2^30, e.g. 17,179,869,184 → 16.0; dwMemoryLoad is already a 0–100
        // percentage.
        return (m.ullTotalPhys / 1_073_741_824.0, (int)m.dwMemoryLoad);
    }

    /// <summary>Nom lisible de Windows.</summary>
    public static string Windows()
    {
        var nom = Registre.Lire("HKLM", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName") as string ?? "Windows";
        // When CurrentBuild is 22000 or more, "Windows 10" in ProductName becomes "Windows 11". A
        // missing or non-numeric build leaves the name unchanged.
        if (int.TryParse(Registre.Lire("HKLM", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild") as string, out int build)
            && build >= 22000)
            nom = nom.Replace("Windows 10", "Windows 11");
        var version = Registre.Lire("HKLM", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion") as string;
        return version is null ? nom : nom + " (" + version + ")";
    }

    /// <summary>
    /// Cumulative idle and kernel+user counters from the previous call; zero before the first call.
    /// </summary>
    private static long ancienRepos, ancienTotal;

    /// <summary>Taux d'occupation du processeur en %.</summary>
    public static int OccupationProcesseur()
    {
        GetSystemTimes(out long repos, out long noyau, out long utilisateur);
        // Kernel time from GetSystemTimes includes idle time, so busy time is total minus idle.
        // For example, dTot = 1000 and dRep = 250 gives 75 %.
        long total = noyau + utilisateur;
        long dTot = total - ancienTotal, dRep = repos - ancienRepos;
        ancienTotal = total; ancienRepos = repos;
        // With no elapsed ticks between two calls, dTot is 0 and the result is 0 instead of a
        // division by zero.
        return dTot <= 0 ? 0 : (int)Math.Clamp(100.0 * (dTot - dRep) / dTot, 0, 100);
    }

    /// <summary>Vide le cache mémoire de tous les processus.</summary>
    public static string LibererMemoire()
    {
        // The load percentage is read before and after trimming to build the message, e.g. "62 % →
        // 48 %".
        int avant = Memoire().Pourcent;
        foreach (var p in Process.GetProcesses())
        {
            using (p)
            {
                // Reading p.Handle throws for processes this account cannot open; the catch skips
                // them.
                try { EmptyWorkingSet(p.Handle); }
                catch
                {
                    // Processus protégés : on les ignore.
                }
            }
        }
        int apres = Memoire().Pourcent;
        return $"Mémoire utilisée : {avant} % → {apres} %.";
    }

    /// <summary>Supprime les fichiers temporaires inutilisés depuis plus d'une heure.</summary>
    public static string NettoyerTemporaires()
    {
        long octets = 0;
        int nombre = 0;
        var dossiers = new[]
        {
            Path.GetTempPath(),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp")
        };
        foreach (var dossier in dossiers)
        {
            if (!Directory.Exists(dossier)) continue;
            foreach (var f in Fichiers(dossier))
            {
                try
                {
                    var info = new FileInfo(f);
                    // Files written to within the last hour are kept.
                    if (DateTime.Now - info.LastWriteTime < TimeSpan.FromHours(1)) continue;
                    long taille = info.Length;
                    // Clearing attributes removes ReadOnly, which would otherwise make Delete
                    // fail.
                    info.Attributes = FileAttributes.Normal;
                    info.Delete();
                    // The size is read before deletion but counted only once Delete has succeeded.
                    octets += taille;
                    nombre++;
                }
                catch
                {
                    // Fichier verrouillé par une application : on le laisse tranquille.
                }
            }
            // After the files, empty subfolders are removed; the two top-level temp folders
            // themselves are never deleted.
            foreach (var sous in Directory.EnumerateDirectories(dossier))
            {
                try { SupprimerVides(sous); }
                catch
                {
                    // Dossier inaccessible : on continue avec les suivants.
                }
            }
        }
        // Bytes are divided by 1,048,576 to give MB, e.g. 5,767,168 → "5.5 Mo".
        return $"{nombre} fichier(s) supprimé(s), {octets / 1_048_576.0:0.#} Mo libérés.";
    }

    private static IEnumerable<string> Fichiers(string dossier)
    {
        // Reparse points are skipped so junctions and links are not followed. ToList forces
        // enumeration inside the try, so an error empties the whole folder's list.
        var opts = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint };
        // Certains dossiers peuvent disparaître pendant le parcours : on s'arrête proprement.
        try { return Directory.EnumerateFiles(dossier, "*", opts).ToList(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Children are processed first, so a folder left empty by their removal is removed too. A
    /// folder that still has entries stays.
    /// </summary>
    private static void SupprimerVides(string dossier)
    {
        foreach (var sous in Directory.EnumerateDirectories(dossier))
            SupprimerVides(sous);
        if (!Directory.EnumerateFileSystemEntries(dossier).Any())
            Directory.Delete(dossier);
    }

    /// <summary>Vide le cache du résolveur DNS (ipconfig /flushdns).</summary>
    public static string ViderDns()
    {
        var (code, _) = Commande.Lancer("ipconfig", "/flushdns");
        // Only the exit code is checked; the command output is ignored.
        return code == 0 ? "Cache DNS vidé." : "Impossible de vider le cache DNS.";
    }

    /// <summary>Teste la latence et la gigue vers les DNS publics.</summary>
    public static string TestPing()
    {
        var lignes = new List<string>();
        // Each target gets five pings with a 1500 ms timeout. BOOSTFACILE_PING, when set, replaces
        // the address for both targets but keeps their labels.
        foreach (var (nom, adresse) in new[] { ("Cloudflare", "1.1.1.1"), ("Google", "8.8.8.8") })
        {
            var temps = new List<long>();
            int perdus = 0;
            using var ping = new Ping();
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    var r = ping.Send(Environment.GetEnvironmentVariable("BOOSTFACILE_PING") ?? adresse, 1500);
                    if (r.Status == IPStatus.Success) temps.Add(r.RoundtripTime);
                    else perdus++;
                }
                catch { perdus++; }
            }
            // Jitter is max minus min. For example, 12, 15 and 20 ms give "16 ms (gigue 8 ms, …)".
            lignes.Add(temps.Count == 0 ? nom + " : aucune réponse"
                : $"{nom} : {temps.Average():0} ms (gigue {temps.Max() - temps.Min()} ms, {perdus} perdu(s))");
        }
        return string.Join("   •   ", lignes);
    }

    /// <summary>Crée un point de restauration pour pouvoir revenir en arrière.</summary>
    public static string PointDeRestauration()
    {
        // On active aussi la protection au passage : Windows la laisse éteinte par défaut,
        // auquel cas la création échoue sans rien expliquer d'utile.
        var (code, sortie) = Commande.Lancer("powershell",
            "-NoProfile -ExecutionPolicy Bypass -Command \"" +
            "Enable-ComputerRestore -Drive $env:SystemDrive -ErrorAction SilentlyContinue; " +
            "Checkpoint-Computer -Description 'Boost Facile' -RestorePointType MODIFY_SETTINGS -WarningVariable a 3>$null; " +
            "if ($a) { 'DEJA' }\"", 300000);
        // The script may run for up to five minutes. On a timeout, Commande.Lancer returns -1, so
        // its message is appended here.
        if (code != 0) return "Le point de restauration n'a pas pu être créé : " + sortie.Trim();
        // The script prints "DEJA" when Checkpoint-Computer raised a warning captured in $a, and
        // that case is reported as an existing recent restore point.
        return sortie.Contains("DEJA")
            ? "Windows a déjà un point de restauration de moins de 24 heures : il servira."
            : "Point de restauration créé.";
    }

    #region Démarrage avec Windows

    /// <summary>
    /// The same task name is used for query, create and delete.
    /// </summary>
    private const string NomTache = "Boost Facile";

    /// <summary>
    /// Only exit code 0 counts as registered; any error from schtasks reads as false.
    /// </summary>
    public static bool DemarreAvecWindows() =>
        Commande.Lancer("schtasks", $"/query /tn \"{NomTache}\"").Code == 0;

    /// <summary>
    /// The created task runs this executable with /cache at logon with highest privileges, and /f
    /// replaces an existing task. Results of both branches are ignored.
    /// </summary>
    public static void DemarrerAvecWindows(bool oui)
    {
        if (oui)
            Commande.Lancer("schtasks", $"/create /f /tn \"{NomTache}\" /sc onlogon /rl highest /tr \"\\\"{Environment.ProcessPath}\\\" /cache\"");
        else
            Commande.Lancer("schtasks", $"/delete /f /tn \"{NomTache}\"");
    }

    #endregion
}
