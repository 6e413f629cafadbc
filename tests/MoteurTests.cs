/*
 * Exercises Moteur end to end against the registry and the data file: applying an optimisation
 * keeps the original values once, restoring writes them back or deletes those that were absent,
 * and every Moteur built afresh sees the same saved state through Donnees. Registre is also
 * checked directly for each value kind round-tripped through JSON, and a failed restore must keep
 * only the values not yet written back. Several tests build a new Moteur after changes, so they
 * rely on what the previous instance wrote to the data file rather than on memory.
 */
using System.Text.Json;
using Microsoft.Win32;
using Xunit;

namespace BoostFacile.Tests;

public class MoteurTests : Propre
{
    private const string GameBar = @"Software\Microsoft\GameBar";

    [Fact]
    public void L_original_est_garde_une_seule_fois_et_une_valeur_absente_est_supprimee()
    {
        Registre.Ecrire(new ValeurReg("HKCU", GameBar, "AutoGameModeEnabled", RegistryValueKind.DWord, 0));
        Moteur m = new();
        Optimisation o = m.Optimisations.First(x => x.Id == "mode-jeu");
        m.Appliquer(o);
        // The second call must not overwrite the backup with the already changed values, or
        // restoring would bring back the optimised state instead of the original 0.
        m.Appliquer(o);
        Assert.True(o.EstActive(m));

        // A new start reads the backup from the data file.
        new Moteur().Restaurer(o);
        Assert.Equal(0, Registre.Lire("HKCU", GameBar, "AutoGameModeEnabled"));
        // AllowAutoGameMode did not exist before applying, so restoring must delete it rather than
        // leave the optimised value in place.
        Assert.Null(Registre.Lire("HKCU", GameBar, "AllowAutoGameMode"));
        Assert.Empty(new Moteur().Sauvegardes());
    }

    [Fact]
    public void Chaque_type_de_valeur_revient_tel_quel()
    {
        foreach ((RegistryValueKind type, object valeur) in new (RegistryValueKind, object)[]
        {
            (RegistryValueKind.DWord, 7), (RegistryValueKind.QWord, 1L << 40), (RegistryValueKind.String, "texte"),
            (RegistryValueKind.ExpandString, @"%TEMP%\jeu"), (RegistryValueKind.MultiString, new[] { "a", "b" }),
            (RegistryValueKind.Binary, new byte[] { 0, 1, 255 }),
        })
        {
            ValeurReg v = new("HKLM", @"SOFTWARE\Essai", type.ToString(), type, valeur);
            Registre.Ecrire(v);
            // Through the data file, as Moteur keeps it.
            ValeurSauvee s = JsonSerializer.Deserialize<ValeurSauvee>(JsonSerializer.Serialize(Registre.Sauver(v)))!;
            // Overwriting with a String of other content checks that restoring brings back both
            // the value and its kind, which GetValueKind confirms two lines below.
            Registre.Ecrire(v with { Type = RegistryValueKind.String, Valeur = "changé" });
            Registre.Restaurer(s);
            Assert.Equal(valeur, Registre.Lire("HKLM", @"SOFTWARE\Essai", type.ToString()));
            Assert.Equal(type, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Essai")!.GetValueKind(type.ToString()));
            Assert.True(Registre.Egal(v));
        }
        // An array that differs in content is not applied yet.
        Assert.False(Registre.Egal(new("HKLM", @"SOFTWARE\Essai", "Binary", RegistryValueKind.Binary, new byte[] { 0, 1, 2 })));
        Assert.False(Registre.Egal(new("HKLM", @"SOFTWARE\Essai", "MultiString", RegistryValueKind.MultiString, new[] { "a", "c" })));
    }

    [Fact]
    public void Une_valeur_qui_ne_revient_pas_reste_sauvegardee()
    {
        Registre.Ecrire(new ValeurReg("HKCU", GameBar, "A", RegistryValueKind.DWord, 1));
        Moteur m = new();
        // The second value cannot be written back: its text is no number.
        m.Donnees.Registre["x"] = [new ValeurSauvee { Ruche = "HKCU", Cle = GameBar, Nom = "A" },
            new ValeurSauvee { Existe = true, Ruche = "HKCU", Cle = GameBar, Nom = "B", Type = "DWord", Texte = "un" }];
        // Entries are restored in order: A, saved without Existe, is deleted before B fails, and
        // the FormatException reaches the caller.
        Assert.Throws<FormatException>(() => m.RestaurerParId("x"));
        Assert.Null(Registre.Lire("HKCU", GameBar, "A"));
        // Only the entry that failed stays saved in the data file, so a later restore can try B
        // again without touching A.
        Assert.Equal("B", Assert.Single(new Moteur().Donnees.Registre["x"]).Nom);
    }

    [Fact]
    public void Sans_rien_a_changer_rien_n_est_garde_et_chaque_interface_compte()
    {
        Moteur m = new();
        Optimisation nagle = m.Optimisations.First(x => x.Id == "nagle");
        // With no interface subkeys there is nothing to change, so Appliquer throws and no backup
        // is kept.
        Assert.Equal("Rien à changer sur ce PC.", Assert.Throws<Exception>(() => m.Appliquer(nagle)).Message);
        Assert.False(m.ASauvegarde("nagle"));

        foreach (string i in new[] { "{a}", "{b}" })
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + i);
        m.Appliquer(nagle);
        // Two interfaces give 4 saved values, so each interface contributes two.
        Assert.Equal(4, m.Donnees.Registre["nagle"].Count);
        Assert.True(nagle.EstActive(m));
    }

    [Fact]
    public void Le_boost_d_un_jeu_se_sauvegarde_et_se_restaure_par_son_id()
    {
        Moteur m = new();
        Jeu jeu = new() { Nom = "Jeu", Exe = "/jeux/Jeu.EXE" };
        m.Appliquer(Moteur.OptimisationJeu(jeu));
        // The id is built from the lowercased exe path: "/jeux/Jeu.EXE" becomes
        // "jeu:/jeux/jeu.exe".
        Assert.Equal(new[] { "jeu:/jeux/jeu.exe" }, m.Sauvegardes());
        Assert.Equal("Boost du jeu : Jeu", m.Donnees.Titres["jeu:/jeux/jeu.exe"]);

        m.RestaurerParId(Moteur.IdJeu(jeu.Exe));
        Assert.Empty(m.Sauvegardes());
        Assert.Null(Registre.Lire("HKCU", @"Software\Microsoft\DirectX\UserGpuPreferences", jeu.Exe));
    }

    [Fact]
    public void Le_plan_d_alimentation_passe_en_performances_puis_revient_au_plan_garde()
    {
        const string economie = "a1841308-3541-4fab-bc81-f71556f20b4a";
        Commande.Lancer("powercfg", "/setactive " + economie);
        Moteur m = new();
        Optimisation plan = m.Optimisations.First(x => x.Id == "plan-performances");
        m.Appliquer(plan);
        m.Appliquer(plan);
        Assert.True(plan.EstActive(m));
        // Textes keeps the scheme active before applying, economie, and the second Appliquer must
        // not replace it with the performance plan.
        Assert.Equal(economie, Donnees.Charger().Textes["plan-performances"]);
        Assert.Equal(new[] { "plan-performances" }, m.Sauvegardes());

        m.RestaurerParId("plan-performances");
        Assert.False(plan.EstActive(m));
        // Restoring reactivates the kept scheme, so getactivescheme names economie again and the
        // backup is removed.
        Assert.Contains(economie, Commande.Lancer("powercfg", "/getactivescheme").Sortie);
        Assert.Empty(m.Sauvegardes());
    }

    [Fact]
    public void Tout_est_garde_d_un_lancement_a_l_autre()
    {
        Donnees d = new() { ModeJeu = true, PointRestaurationPropose = true };
        d.Registre["x"] = [new ValeurSauvee { Existe = true, Ruche = "HKLM", Cle = "K", Nom = "N", Type = "MultiString", Texte = "a\0b" }];
        d.Textes["t"] = "v";
        d.Titres["x"] = "Titre";
        d.JeuxAjoutes.Add(new JeuAjoute { Nom = "J", Exe = "/j.exe" });
        d.ExeChoisis["k"] = "/e.exe";
        d.Enregistrer();
        Assert.Equal(JsonSerializer.Serialize(d), JsonSerializer.Serialize(Donnees.Charger()));

        // A file that cannot be read gives empty data.
        File.WriteAllText(Path.Combine(Home, ".local/share/BoostFacile/donnees.json"), "{ pas du json");
        // Unreadable JSON must load as empty Donnees instead of throwing.
        Assert.Equal(JsonSerializer.Serialize(new Donnees()), JsonSerializer.Serialize(Donnees.Charger()));
    }
}
