/*
 * Builds the list of installed games from Steam libraries, Epic manifests, GOG registry entries
 * and games the user added by hand. Each source is a lazy iterator, so its errors surface while
 * Tous enumerates it, inside that source's own try. Each game's exe comes from the user's saved
 * choice, then the launcher's data, and otherwise the largest non-excluded .exe up to three
 * folders deep. Exes and ExeIgnore are also public, so other code can reuse the same filtering.
 */
using Microsoft.Win32;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BoostFacile;

internal static class Detection
{
    /// <summary>
    /// Only the file name without its extension is tested, and the patterns match anywhere in it:
    /// "UnityCrashHandler64" is ignored because it contains "crash".
    /// </summary>
    public static bool ExeIgnore(string chemin) => exclus.IsMatch(Path.GetFileNameWithoutExtension(chemin));

    /// <summary>Tous les jeux detectes + ceux ajoutes a la main, avec l'exe corrige par l'utilisateur.</summary>
    public static List<Jeu> Tous(Donnees d)
    {
        var liste = new List<Jeu>();
        // Each source has its own try, so if one launcher's registry key or files fail, the other
        // sources are still listed.
        try { liste.AddRange(Steam()); } catch { }
        try { liste.AddRange(Epic()); } catch { }
        try { liste.AddRange(Gog()); } catch { }
        foreach (var a in d.JeuxAjoutes)
            liste.Add(new Jeu { Nom = a.Nom, Source = "Ajouté", Dossier = Path.GetDirectoryName(a.Exe) ?? "", Exe = a.Exe });
        foreach (var j in liste)
            if (d.ExeChoisis.TryGetValue(j.Cle, out var exe) && File.Exists(exe)) j.Exe = exe;
        // GroupBy keeps the first entry for each Cle, in list order Steam, Epic, GOG, then manual;
        // a game whose folder no longer exists is dropped.
        return liste.Where(j => Directory.Exists(j.Dossier)).GroupBy(j => j.Cle).Select(g => g.First())
            .OrderBy(j => j.Nom, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    private static IEnumerable<Jeu> Steam()
    {
        // SteamPath is stored with forward slashes, so they are converted to backslashes.
        var chemin = Registry.CurrentUser.OpenSubKey("Software\\Valve\\Steam")?.GetValue("SteamPath") as string;
        if (string.IsNullOrEmpty(chemin)) yield break;
        chemin = chemin.Replace('/', '\\');
        var dossiers = new List<string> { chemin };
        var vdf = Path.Combine(chemin, "steamapps", "libraryfolders.vdf");
        if (File.Exists(vdf))
            foreach (Match m in Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s+\"([^\"]+)\""))
                dossiers.Add(m.Groups[1].Value.Replace("\\\\", "\\"));

        // Distinct, ignoring case, stops a library from being scanned twice when the .vdf also
        // lists the main Steam folder.
        foreach (var lib in dossiers.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var apps = Path.Combine(lib, "steamapps");
            if (!Directory.Exists(apps)) continue;
            foreach (var fic in Directory.GetFiles(apps, "appmanifest_*.acf"))
            {
                string texte;
                try { texte = File.ReadAllText(fic); } catch { continue; }
                var nom = Regex.Match(texte, "\"name\"\\s+\"([^\"]+)\"").Groups[1].Value;
                var dossier = Regex.Match(texte, "\"installdir\"\\s+\"([^\"]+)\"").Groups[1].Value;
                // Manifests without a name or an installdir are skipped, as are Steam's own
                // runtimes and tools.
                if (nom == "" || dossier == "" || Regex.IsMatch(nom, "Redistributable|Steam Linux Runtime|Proton|Steamworks|SteamVR", RegexOptions.IgnoreCase)) continue;
                var dossierJeu = Path.Combine(apps, "common", dossier);
                yield return new Jeu { Nom = nom, Source = "Steam", Dossier = dossierJeu, Exe = DevinerExe(dossierJeu) };
            }
        }
    }

    private static IEnumerable<Jeu> Epic()
    {
        var dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Epic", "EpicGamesLauncher", "Data", "Manifests");
        if (!Directory.Exists(dossier)) yield break;
        foreach (var fic in Directory.GetFiles(dossier, "*.item"))
        {
            Jeu? j = null;
            try
            {
                // A yield return cannot sit inside a try that has a catch, so the game is built in
                // j and yielded after the try.
                using var doc = JsonDocument.Parse(File.ReadAllText(fic));
                var r = doc.RootElement;
                var nom = r.GetProperty("DisplayName").GetString() ?? "";
                var dos = r.GetProperty("InstallLocation").GetString() ?? "";
                var sousExe = r.TryGetProperty("LaunchExecutable", out var v) ? v.GetString() : null;
                // LaunchExecutable is relative to InstallLocation; if it is missing or the file
                // does not exist, the exe is guessed from the folder.
                var exe = string.IsNullOrEmpty(sousExe) ? null : Path.Combine(dos, sousExe);
                j = new Jeu { Nom = nom, Source = "Epic Games", Dossier = dos,
                    Exe = exe != null && File.Exists(exe) ? exe : DevinerExe(dos) };
            }
            catch { }
            if (j != null) yield return j;
        }
    }

    private static IEnumerable<Jeu> Gog()
    {
        // This reads the 32-bit registry view, where the GOG.com\Games key is looked up.
        using var racine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
            .OpenSubKey(@"SOFTWARE\GOG.com\Games");
        if (racine == null) yield break;
        foreach (var nom in racine.GetSubKeyNames())
        {
            using var s = racine.OpenSubKey(nom);
            var titre = s?.GetValue("gameName") as string;
            var dossier = s?.GetValue("path") as string;
            var exe = s?.GetValue("exe") as string;
            // Entries without a name or a path are skipped; the exe is optional.
            if (string.IsNullOrEmpty(titre) || string.IsNullOrEmpty(dossier)) continue;
            yield return new Jeu { Nom = titre, Source = "GOG", Dossier = dossier,
                Exe = exe != null && File.Exists(exe) ? exe : DevinerExe(dossier) };
        }
    }

    /// <summary>L'exe principal d'un jeu : le plus gros .exe, en cherchant un peu plus bas.</summary>
    private static string? DevinerExe(string dossier)
    {
        if (!Directory.Exists(dossier)) return null;
        // Returns the largest .exe found up to three levels down, or null if there are none.
        return Exes(dossier, 3).Select(f => new FileInfo(f)).OrderByDescending(f => f.Length)
            .FirstOrDefault()?.FullName;
    }

    /// <summary>Les .exe d'un dossier et de ses sous-dossiers, sans installeurs ni outils annexes.</summary>
    public static List<string> Exes(string dossier, int profondeur)
    {
        var liste = new List<string>();
        try
        {
            liste.AddRange(Directory.GetFiles(dossier, "*.exe").Where(f => !ExeIgnore(f)));
            if (profondeur > 0)
                foreach (var d in Directory.GetDirectories(dossier))
                    if (!Regex.IsMatch(Path.GetFileName(d), "^(_CommonRedist|redist|directx|support|installers?|EasyAntiCheat|BattlEye)$", RegexOptions.IgnoreCase))
                        liste.AddRange(Exes(d, profondeur - 1));
        }
        catch { }
        return liste;
    }

    /// <summary>
    /// All the patterns are substrings, matched without regard to case, except ^eac, which must
    /// start the name.
    /// </summary>
    static readonly Regex exclus = new("crash|setup|install|redist|vc_?redist|dxsetup|directx|unins|update|report|helper|launcher|easyanticheat|^eac|battleye|be_service|unitycrash|cefprocess|webhelper|dotnet|prereq|uploader|benchmark",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
