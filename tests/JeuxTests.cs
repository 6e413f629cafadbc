/*
 * Tests game discovery, per-game boosts and the live game mode through the main window and the
 * data store. Fake launcher libraries are built as folders, manifest files and registry keys, and
 * the list page is then read back as text. Each boost is checked by reading the registry values it
 * writes and by checking that they are gone once it is undone. The live-mode tests start real
 * processes, call the mode's check step directly, and watch the process priorities it sets and
 * later restores.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Xunit;

namespace BoostFacile.Tests;

public class JeuxTests : Propre
{
    /// <summary>
    /// The trailing backslash lets an executable's file name be appended directly, as in Ifeo +
    /// @"MonJeu.exe\PerfOptions".
    /// </summary>
    private const string Ifeo = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options\";

    /// <summary>
    /// Writes an appmanifest_&lt;id&gt;.acf in key-value text giving appid, name and installdir. It
    /// also creates &lt;installdir&gt;.exe under steamapps/common, so each manifest points at an
    /// existing executable.
    /// </summary>
    private static void Manifeste(string bibliotheque, int id, string nom, string dossier)
    {
        File.WriteAllText(Path.Combine(bibliotheque, "steamapps", $"appmanifest_{id}.acf"),
            $"\"AppState\"\n{{\n\t\"appid\"\t\t\"{id}\"\n\t\"name\"\t\t\"{nom}\"\n\t\"installdir\"\t\t\"{dossier}\"\n}}\n");
        Fichier(Path.Combine(bibliotheque, "steamapps", "common", dossier, dossier + ".exe"), 10);
    }

    /// <summary>
    /// The key is created in the 32-bit registry view. gameName, path and exe are the three values
    /// a game entry is read from here.
    /// </summary>
    private static RegistryKey Gog(string id, string nom, string dossier, string exe)
    {
        RegistryKey k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\GOG.com\Games\" + id)!;
        k.SetValue("gameName", nom);
        k.SetValue("path", dossier);
        k.SetValue("exe", exe);
        return k;
    }

    [Fact]
    public void Mes_jeux_liste_Steam_GOG_et_les_jeux_ajoutes_puis_actualise()
    {
        // Dossier is given the steamapps subfolder so that it exists, and the parent folder is
        // kept as the library root used below.
        string steam = Dossier("Steam", "steamapps"), bibliotheque = Dossier("Bibliotheque", "steamapps");
        steam = Path.GetDirectoryName(steam)!;
        bibliotheque = Path.GetDirectoryName(bibliotheque)!;
        Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam")!.SetValue("SteamPath", steam);
        // libraryfolders.vdf names the second library, so AutreJeu can only be found by following
        // this file from the path stored under SteamPath.
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{bibliotheque}\"\n\t}}\n}}\n");
        Manifeste(steam, 10, "Jeu Steam", "JeuSteam");
        // App 228980 is the shared redistributables package. Its absence from the page below shows
        // it is filtered out, which makes the count 4 rather than 5.
        Manifeste(steam, 228980, "Steamworks Common Redistributables", "Steamworks Shared");
        Manifeste(bibliotheque, 20, "Autre Jeu", "AutreJeu");
        string gog = Dossier("GOG");
        Gog("1", "Jeu GOG", gog, Fichier(gog + "/JeuGog.exe", 10));
        new Donnees { JeuxAjoutes = { new JeuAjoute { Nom = "Jeu Ajouté", Exe = Fichier(Dossier("Ajoute") + "/a.exe", 10) } } }.Enregistrer();

        FenetrePrincipale f = Fenetre();
        string page = Textes(Afficher(f, "jeux"));
        Assert.Contains("Jeux trouvés (4)", page);
        // The newlines on both sides make each name match only as a whole line of the page text.
        // The "  •  " entries check the source tag shown before each path.
        foreach (string nom in new[] { "\nAutre Jeu\n", "\nJeu Ajouté\n", "\nJeu GOG\n", "\nJeu Steam\n", "Steam  •  ", "GOG  •  ", "Ajouté  •  " })
            Assert.Contains(nom, page);
        Assert.DoesNotContain("Steamworks", page);

        // The new manifest is written after the page is built, so reaching 5 proves that
        // "Actualiser la liste" rescans the disk.
        Manifeste(bibliotheque, 21, "Nouveau Jeu", "NouveauJeu");
        Bouton(Page(f), "Actualiser la liste").PerformClick();
        Assert.Contains("Jeux trouvés (5)", Textes(Page(f)));
    }

    [Fact]
    public void Detection_exe_devine_exe_choisi_dossier_disparu_et_doublon()
    {
        string gog = Dossier("GOG");
        Fichier(gog + "/petit.exe", 100);
        string principal = Fichier(gog + "/bin/x64/Jeu.exe", 500);
        // These files are larger than Jeu.exe but are installers, crash handlers, uninstallers or
        // redistributables. The guess must skip them and choose the 500-size file over the
        // 100-size one.
        foreach (string ignore in new[] { "/setup.exe", "/UnityCrashHandler64.exe", "/unins000.exe", "/redist/grand.exe" })
            Fichier(gog + ignore, 900);
        // Both keys name an exe that does not exist, which forces the guess. They share one
        // folder, which tests merging the duplicate.
        Gog("1", "Jeu GOG", gog, gog + "/absent.exe");
        Gog("2", "Jeu GOG en double", gog, gog + "/absent.exe");
        Donnees d = new() { JeuxAjoutes = { new JeuAjoute { Nom = "Disparu", Exe = Path.Combine(Home, "nulle-part", "x.exe") } } };

        // One entry for the two keys that name the same folder; the vanished folder is dropped.
        Jeu jeu = Detection.Tous(d).Single();
        Assert.Equal(principal, jeu.Exe);

        // An exe chosen for the game's key overrides the guess. A chosen file that is missing,
        // such as efface.exe, falls back to the guessed exe.
        d.ExeChoisis[jeu.Cle] = gog + "/petit.exe";
        Assert.Equal(gog + "/petit.exe", Detection.Tous(d).Single().Exe);
        d.ExeChoisis[jeu.Cle] = gog + "/efface.exe";
        Assert.Equal(principal, Detection.Tous(d).Single().Exe);
    }

    [Fact]
    public void Ajouter_un_jeu_par_son_exe_puis_le_retirer_annule_son_boost()
    {
        string exe = Fichier(Dossier("Ajout") + "/MonJeu.exe", 10);
        FenetrePrincipale f = Fenetre();
        // Repondre is called before the click, so its answer is ready when the button asks for a
        // file.
        Repondre(exe);
        Bouton(Afficher(f, "jeux"), "Ajouter un jeu…").PerformClick();
        Control page = Page(f);
        Assert.Contains("Jeux trouvés (1)", Textes(page));
        Assert.Equal(exe, Donnees.Charger().JeuxAjoutes.Single().Exe);

        Cliquer(Tous<Interrupteur>(Ligne(page, exe)).Single());
        Assert.NotNull(Registre.Lire("HKLM", Ifeo + @"MonJeu.exe\PerfOptions", "CpuPriorityClass"));
        // Removing the game must also delete the IFEO priority value that the switch set just
        // above.
        Bouton(Ligne(page, exe), "Retirer").PerformClick();
        Assert.Contains("Jeux trouvés (0)", Textes(Page(f)));
        Assert.Empty(Donnees.Charger().JeuxAjoutes);
        Assert.Null(Registre.Lire("HKLM", Ifeo + @"MonJeu.exe\PerfOptions", "CpuPriorityClass"));
    }

    [Fact]
    public void Choisir_l_exe_a_la_main_retire_l_ancien_boost_et_survit_a_la_detection()
    {
        string gog = Dossier("GOG");
        string devine = Fichier(gog + "/Gros.exe", 500), choisi = Fichier(gog + "/Vrai.exe", 10);
        // An empty exe makes detection guess, and it picks Gros.exe as the larger file.
        Gog("1", "Jeu GOG", gog, "");
        FenetrePrincipale f = Fenetre();
        Control page = Afficher(f, "jeux");
        Cliquer(Tous<Interrupteur>(Ligne(page, devine)).Single());

        Repondre(choisi);
        // Picking another exe moves the game to it, so the boost written for Gros.exe has to be
        // removed.
        Bouton(Ligne(page, devine), "Choisir l'exe…").PerformClick();
        Assert.Null(Registre.Lire("HKLM", Ifeo + @"Gros.exe\PerfOptions", "CpuPriorityClass"));
        Bouton(Page(f), "Actualiser la liste").PerformClick();
        Assert.Contains("GOG  •  " + choisi, Textes(Page(f)));
        Assert.Equal(choisi, Donnees.Charger().ExeChoisis.Values.Single());
    }

    [Fact]
    public void Boost_d_un_jeu_priorite_haute_et_carte_puissante_puis_retour()
    {
        string exe = Fichier(Dossier("Ajout") + "/MonJeu.exe", 10);
        new Donnees { JeuxAjoutes = { new JeuAjoute { Nom = "MonJeu", Exe = exe } } }.Enregistrer();
        FenetrePrincipale f = Fenetre();
        Interrupteur boost = Tous<Interrupteur>(Ligne(Afficher(f, "jeux"), exe)).Single();
        Cliquer(boost);
        Assert.True(boost.Actif);
        // A CpuPriorityClass of 3 under IFEO PerfOptions means high priority. "GpuPreference=2;"
        // asks DirectX for the high-performance GPU for this exe path.
        Assert.Equal(3, Registre.Lire("HKLM", Ifeo + @"MonJeu.exe\PerfOptions", "CpuPriorityClass"));
        Assert.Equal("GpuPreference=2;", Registre.Lire("HKCU", @"Software\Microsoft\DirectX\UserGpuPreferences", exe));
        Cliquer(boost);
        Assert.False(boost.Actif);
        Assert.Null(Registre.Lire("HKLM", Ifeo + @"MonJeu.exe\PerfOptions", "CpuPriorityClass"));
        Assert.Null(Registre.Lire("HKCU", @"Software\Microsoft\DirectX\UserGpuPreferences", exe));
    }

    [Fact]
    public void Mode_jeu_en_direct_booste_le_jeu_lance_et_remet_tout_a_sa_fin()
    {
        string exe = Fichier(Dossier("Partie") + "/Partie.exe", 0, "/bin/sleep");
        // This file has the same name as the game but sits in another folder. The first check must
        // not take it for the game, so matching is done on the full path.
        string ailleurs = Fichier(Dossier("Ailleurs") + "/Partie.exe", 0, "/bin/sleep");
        string fond = Fichier(Dossier("Fond") + "/Spotify", 0, "/bin/sleep");
        new Donnees { JeuxAjoutes = { new JeuAjoute { Nom = "Partie", Exe = exe } } }.Enregistrer();
        FenetrePrincipale f = Fenetre();
        ModeJeuEnDirect mode = Champ<ModeJeuEnDirect>(f, "modeJeu");
        // The mode's exes map is filled in the background, so the test waits until it has entries
        // before switching the mode on.
        Pomper(() => Champ<Dictionary<string, Jeu>>(mode, "exes").Count > 0);
        Cliquer(Tous<Interrupteur>(Ligne(Afficher(f, "jeux"), "Mode Jeu en direct")).Single());
        Assert.True(Donnees.Charger().ModeJeu);

        // Mono's Process.Start can return before the child has become the program it starts.
        Process Lancer(string chemin)
        {
            Process p = Process.Start(chemin, "60")!;
            Pomper(() => Process.GetProcessById(p.Id).ProcessName == Path.GetFileNameWithoutExtension(chemin));
            return p;
        }
        List<Process> lances = new[] { fond, ailleurs }.Select(Lancer).ToList();
        try
        {
            Appeler(mode, "Verifier");
            Assert.Null(mode.JeuEnCours);
            Process jeu = Lancer(exe);
            lances.Add(jeu);
            Appeler(mode, "Verifier");
            Assert.Equal("Partie", mode.JeuEnCours?.Nom);
            Assert.Equal(ProcessPriorityClass.High, Process.GetProcessById(jeu.Id).PriorityClass);
            // lances[0] is the background program. It is lowered to BelowNormal while the game
            // runs and must be back at Normal once the game ends.
            Assert.Equal(ProcessPriorityClass.BelowNormal, Process.GetProcessById(lances[0].Id).PriorityClass);
            Assert.Contains("Partie est en cours", Champ<Label>(f, "lblModeJeu").Text);
            Assert.True(Dessine(Champ<Label>(f, "lblModeJeu")));

            jeu.Kill();
            jeu.WaitForExit();
            Appeler(mode, "Verifier");
            Assert.Null(mode.JeuEnCours);
            Assert.Equal(ProcessPriorityClass.Normal, Process.GetProcessById(lances[0].Id).PriorityClass);
        }
        finally
        {
            // Every started process is killed even if an assertion fails. The empty catch covers
            // the game, which was already killed.
            foreach (Process p in lances) try { p.Kill(); } catch { }
        }

        // Closing only hides the window while the mode runs; at the next start the mode runs again.
        f.Close();
        Assert.False(f.IsDisposed || f.Visible);
        // A fresh window reads the saved ModeJeu flag and starts the mode again.
        Assert.True(Champ<ModeJeuEnDirect>(Fenetre(), "modeJeu").Actif);
    }

    [Fact]
    public void Mode_jeu_en_direct_passe_les_processus_qui_se_terminent_pendant_son_tour()
    {
        ModeJeuEnDirect mode = new();
        using Process boucle = Process.Start("bash", "-c 'while :; do /bin/true; done'")!;
        try { for (DateTime fin = DateTime.Now.AddSeconds(3); DateTime.Now < fin;) Appeler(mode, "Verifier"); }
        finally { boucle.Kill(); }
    }

    [Fact]
    public void Demarrer_avec_Windows_cree_puis_supprime_la_tache()
    {
        FenetrePrincipale f = Fenetre();
        Interrupteur inter = Tous<Interrupteur>(Ligne(Afficher(f, "jeux"), "Démarrer avec Windows")).Single();
        Cliquer(inter);
        Assert.True(inter.Actif);
        // The page is rebuilt so that the new switch shows the state read back from the system,
        // not the one left by the click.
        inter = Tous<Interrupteur>(Ligne(Afficher(f, "jeux"), "Démarrer avec Windows")).Single();
        Assert.True(inter.Actif);
        Cliquer(inter);
        Assert.False(inter.Actif);
        Assert.False(Outils.DemarreAvecWindows());
    }
}
