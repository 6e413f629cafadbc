/*
 * Applies and undoes optimisations in two ways. Special optimisations run their own delegates and
 * are marked "actif" in Donnees.Textes. Registry optimisations first save each original value in
 * Donnees.Registre and write that backup to disk, and only then write the new values. Restaurer
 * and RestaurerParId send each id to the matching undo path, then clear its title and backup.
 * OptimisationJeu builds a per-game optimisation whose id comes from IdJeu.
 */
using Microsoft.Win32;

namespace BoostFacile;

/// <summary>Applique et annule les optimisations. Toujours une sauvegarde avant de modifier.</summary>
public class Moteur
{
    public Donnees Donnees { get; } = Donnees.Charger();
    public List<Optimisation> Optimisations { get; } = Catalogue.Toutes();

    public void Appliquer(Optimisation o)
    {
        Donnees.Titres[o.Id] = o.Titre;

        if (o.AppliquerSpecial != null)
        {
            o.AppliquerSpecial(this);
            Donnees.Textes.TryAdd(o.Id, "actif");
        }
        else
        {
            var valeurs = o.Valeurs();
            // Throws before any backup or write happens, so the registry is left unchanged.
            if (valeurs.Count == 0) throw new Exception("Rien à changer sur ce PC.");

            // Sauvegarde AVANT : on ne modifie jamais rien sans pouvoir annuler
            if (!Donnees.Registre.TryGetValue(o.Id, out var sauv)) Donnees.Registre[o.Id] = sauv = [];
            // A value is saved only the first time it is seen, so applying again never replaces
            // the true original with an already-changed value.
            foreach (var v in valeurs)
                if (!sauv.Any(s => s.Ruche == v.Ruche && s.Cle.Equals(v.Cle, StringComparison.OrdinalIgnoreCase)
                                                      && s.Nom.Equals(v.Nom, StringComparison.OrdinalIgnoreCase)))
                    sauv.Add(Registre.Sauver(v));
            // The backup is saved to disk before any registry write, so the originals are kept
            // even if a write fails partway.
            Donnees.Enregistrer(); // sauvegarde d'abord

            foreach (var v in valeurs) Registre.Ecrire(v);
            o.Apres?.Invoke();
        }
        Donnees.Enregistrer();
    }

    public void Restaurer(Optimisation o)
    {
        if (o.RestaurerSpecial != null)
        {
            o.RestaurerSpecial(this);
            Donnees.Textes.Remove(o.Id);
        }
        else
        {
            RestaurerParId(o.Id);
            // Returns here because RestaurerParId already removes the title and saves.
            return;
        }
        Donnees.Titres.Remove(o.Id);
        Donnees.Enregistrer();
    }

    public void RestaurerParId(string id)
    {
        var o = Optimisations.FirstOrDefault(x => x.Id == id);
        // Special optimisations go back through Restaurer, which clears Textes and Titres itself.
        if (o?.RestaurerSpecial != null) { Restaurer(o); return; }
        Exception? erreur = null;
        if (Donnees.Registre.TryGetValue(id, out var sauv))
            foreach (var v in sauv.ToList())
                try { Registre.Restaurer(v); sauv.Remove(v); } catch (Exception ex) { erreur = ex; }
        // A value that could not be restored stays in the backup, so the restore can be tried again.
        if (erreur != null) { Donnees.Enregistrer(); throw erreur; }
        // Only reached when every value was restored.
        Donnees.Registre.Remove(id);
        Donnees.Titres.Remove(id);
        Donnees.Enregistrer();
    }

    public List<string> Sauvegardes()
        => Donnees.Registre.Keys
            .Concat(Donnees.Textes.Keys.Where(k => !k.Contains(':'))).Distinct().ToList();

    public bool ASauvegarde(string id)
        => Donnees.Registre.ContainsKey(id) || Donnees.Textes.ContainsKey(id);

    /// <summary>
    /// For example, C:\Games\X.exe gives the id "jeu:c:\games\x.exe".
    /// </summary>
    public static string IdJeu(string exe) => "jeu:" + exe.ToLowerInvariant();

    /// <summary>Le boost d'un jeu : priorite CPU haute, graphique sur la carte puissante.</summary>
    public static Optimisation OptimisationJeu(Jeu jeu)
        => new()
        {
            Id = IdJeu(jeu.Exe),
            Titre = "Boost du jeu : " + jeu.Nom,
            Description = "",
            Valeurs = () => [
                // IFEO depuis le nom de l'exe : le jeu demarre deja au max
                new ValeurReg("HKLM",
                    "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Image File Execution Options\\" + Path.GetFileName(jeu.Exe) + "\\PerfOptions",
                    "CpuPriorityClass", RegistryValueKind.DWord, 3),
                new ValeurReg("HKCU", @"Software\Microsoft\DirectX\UserGpuPreferences", jeu.Exe,
                    RegistryValueKind.String, "GpuPreference=2;")
            ]
        };
}
