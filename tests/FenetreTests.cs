using System.Collections;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace BoostFacile.Tests;

public class FenetreTests : Propre
{
    [Fact]
    public void Demarrage_montre_la_barre_l_accueil_et_l_icone()
    {
        FenetrePrincipale f = Fenetre();
        Panel barre = Champ<Panel>(f, "barreGauche");
        string textes = Textes(barre);
        foreach (string attendu in new[] { "Accueil", "Optimisations", "Mes jeux", "Restaurer", "Version " })
            Assert.Contains(attendu, textes);
        Assert.NotNull(Tous<PictureBox>(barre).Single().Image);
        Assert.True(Champ<NotifyIcon>(f, "zone").Visible);
        Assert.Contains("Prêt à jouer ?", Textes(Page(f)));
        foreach ((string bouton, string titre) in new[] { ("Optimisations", "Optimisations"), ("Mes jeux", "Mes jeux"), ("Restaurer", "Restaurer"), ("Accueil", "Prêt à jouer ?") })
        {
            Tous<Button>(barre).First(b => b.Text.EndsWith(bouton)).PerformClick();
            Assert.Equal(titre, Tous<Titre>(Page(f)).First().Text);
        }
    }

    [Fact]
    public void Demarrage_cache_attend_Ouvrir_et_Quitter_ferme()
    {
        FenetrePrincipale f = Fenetre(cache: true);
        Assert.False(f.Visible);
        Assert.True(f.IsHandleCreated);
        ToolStripItemCollection menu = Champ<NotifyIcon>(f, "zone").ContextMenuStrip.Items;
        menu[0].PerformClick();
        Assert.True(f.Visible);
        menu[1].PerformClick();
        Assert.True(f.IsDisposed);
    }

    [Fact]
    public void Un_deuxieme_lancement_montre_la_premiere_instance()
    {
        Thread premier = new(() => Appeler(typeof(Program), "Main", new object[] { new[] { "/cache" } }));
        premier.SetApartmentState(ApartmentState.STA);
        premier.Start();
        // Mono lists a window in OpenForms only once shown; its table of window handles has them all,
        // and the thread that makes the windows locks that table while it adds one.
        Hashtable fenetres = (Hashtable)typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd")!
            .GetField("windows", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        FenetrePrincipale? f = null;
        Pomper(() =>
        {
            lock (fenetres) f = fenetres.Values.Cast<object>()
                .Select(h => Control.FromHandle((IntPtr)h.GetType().GetProperty("Handle")!.GetValue(h)!))
                .OfType<FenetrePrincipale>().FirstOrDefault();
            return f != null;
        });
        Assert.False(f!.Visible);

        Appeler(typeof(Program), "Main", new object[] { Array.Empty<string>() });
        Pomper(() => f.Visible);
        f.BeginInvoke(new Action(() => Champ<NotifyIcon>(f, "zone").ContextMenuStrip.Items[1].PerformClick()));
        Assert.True(premier.Join(10000));
    }

    [Fact]
    public void Accueil_compte_les_optimisations_actives_et_decrit_le_PC()
    {
        const string carte = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\";
        Registry.LocalMachine.CreateSubKey(carte + "0000")!.SetValue("DriverDesc", "Carte d'essai");
        Registry.LocalMachine.CreateSubKey(carte + "0001")!.SetValue("DriverDesc", "Microsoft Basic Display Adapter");
        Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0")!.SetValue("ProcessorNameString", " Processeur d'essai ");
        RegistryKey version = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion")!;
        version.SetValue("ProductName", "Windows 10 Pro");
        version.SetValue("CurrentBuild", "22631");
        version.SetValue("DisplayVersion", "23H2");
        Moteur m = new();
        m.Appliquer(m.Optimisations.First(o => o.Id == "mode-jeu"));

        FenetrePrincipale f = Fenetre();
        string page = Textes(Page(f));
        Assert.Contains("1 sur 9 optimisations actives", page);
        Assert.Equal(11, Champ<Jauge>(f, "jaugeScore").Valeur);
        Assert.Equal("tout optimiser", Champ<GrosBouton>(f, "grosBouton").Sous);
        Assert.Matches(@"Processeur utilisé : \d+ %", page);
        Assert.Matches(@"Mémoire utilisée : \d+ %", page);
        foreach (string info in new[] { "\nProcesseur d'essai\n", "\nCarte d'essai\n", " Go\n", "Windows 11 Pro (23H2)" })
            Assert.Contains(info, page);

        // Narrowed, the page hands its usable width to every row, the home card included.
        f.Width = f.MinimumSize.Width;
        Control liste = Page(f);
        foreach (Control c in liste.Controls)
            Assert.Equal(liste.Width - liste.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth - c.Margin.Horizontal, c.Width);
        Jauge score = Champ<Jauge>(f, "jaugeScore");
        Assert.Equal(score.Parent.Width - Theme.S(22), score.Right);
    }

    [Fact]
    public void Boost_applique_les_recommandees_une_fois_le_point_propose_et_dit_les_echecs()
    {
        FenetrePrincipale f = Fenetre();
        string chemin = Environment.GetEnvironmentVariable("PATH")!;
        // Without the stand-ins, powercfg cannot run and the power plan fails.
        Environment.SetEnvironmentVariable("PATH", string.Join(":", chemin.Split(':').Where(d => !File.Exists(Path.Combine(d, "powercfg")))));
        try
        {
            Repondre("No", "OK");
            Appeler(f, "ToutOptimiser");
            Pomper(() => Messages.Count == 2 && Champ<GrosBouton>(f, "grosBouton").Enabled);
        }
        finally { Environment.SetEnvironmentVariable("PATH", chemin); }

        Assert.Contains("point de restauration", Messages[0]);
        Assert.True(Donnees.Charger().PointRestaurationPropose);
        Assert.StartsWith("6 optimisation(s) appliquée(s).\n\nRedémarre ton PC", Messages[1]);
        Assert.Contains("• Plan d'alimentation Performances élevées : ", Messages[1]);
        Moteur m = new();
        Assert.Equal(new[] { "applis-arriere-plan", "game-dvr", "gpu-materiel", "jeux-fenetres", "limitation-reseau", "mode-jeu" },
            m.Optimisations.Where(o => o.EstActive(m)).Select(o => o.Id).OrderBy(i => i));

        // The question is asked only once; with the plan applied too, nothing is left to do.
        Repondre("OK");
        Appeler(f, "ToutOptimiser");
        Pomper(() => Messages.Count == 3 && Champ<GrosBouton>(f, "grosBouton").Enabled);
        Assert.StartsWith("1 optimisation(s) appliquée(s).", Messages[2]);
        Assert.Equal("déjà optimisé ✓", Champ<GrosBouton>(f, "grosBouton").Sous);
    }

    [Fact]
    public void Outil_rapide_ecrit_son_resultat_sous_les_boutons()
    {
        FenetrePrincipale f = Fenetre();
        Bouton(Page(f), "Vider le cache DNS").PerformClick();
        Pomper(() => Champ<Label>(f, "lblResultat").Text == "Cache DNS vidé.");
    }

    [Fact]
    public void Interrupteur_d_optimisation_applique_restaure_et_montre_l_echec()
    {
        Registre.Ecrire(new ValeurReg("HKCU", @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications", "GlobalUserDisabled", RegistryValueKind.DWord, 0));
        FenetrePrincipale f = Fenetre();
        Control page = Afficher(f, "optimisations");
        string textes = Textes(page);
        foreach (string titre in new[] { "\nWindows\n", "\nAlimentation\n", "\nGraphismes\n", "\nRéseau\n", "\nArrière-plan\n", "AVANCÉ", "REDÉMARRAGE" })
            Assert.Contains(titre, textes);
        Assert.Equal(9, Tous<Interrupteur>(page).Count());

        Interrupteur inter = Tous<Interrupteur>(Ligne(page, "Couper les applis en arrière-plan")).Single();
        Cliquer(inter);
        Assert.True(inter.Actif);
        Assert.Equal("0", Donnees.Charger().Registre["applis-arriere-plan"].Single().Texte);
        Cliquer(inter);
        Assert.False(inter.Actif);
        Assert.Equal(0, Registre.Lire("HKCU", @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications", "GlobalUserDisabled"));

        // No network interface: nothing to change, the error is shown and the switch stays off.
        Repondre("OK");
        Interrupteur nagle = Tous<Interrupteur>(Ligne(page, "Nagle")).Single();
        Cliquer(nagle);
        Assert.False(nagle.Actif);
        Assert.Equal("Impossible d'appliquer cette optimisation.\n\nRien à changer sur ce PC.", Messages.Single());
    }

    [Fact]
    public void Page_restaurer_restaure_un_changement_puis_tout_apres_confirmation()
    {
        Moteur m = new();
        m.Appliquer(m.Optimisations.First(o => o.Id == "mode-jeu"));
        m.Appliquer(m.Optimisations.First(o => o.Id == "jeux-fenetres"));
        FenetrePrincipale f = Fenetre();
        Control page = Afficher(f, "restaurer");
        Assert.Contains("Changements sauvegardés (2)", Textes(page));
        Assert.Contains("2 valeur(s) d'origine gardée(s).", Textes(Ligne(page, "Mode Jeu de Windows")));

        Bouton(Ligne(page, "Mode Jeu de Windows"), "Restaurer").PerformClick();
        page = Page(f);
        Assert.Contains("Changements sauvegardés (1)", Textes(page));
        Assert.Null(Registre.Lire("HKCU", @"Software\Microsoft\GameBar", "AutoGameModeEnabled"));

        Repondre("Yes", "OK");
        Bouton(page, "Tout restaurer").PerformClick();
        Assert.Equal("Remettre tous les réglages d'origine ?", Messages[0]);
        Assert.Contains("Changements sauvegardés (0)", Textes(Page(f)));
        Assert.Null(Registre.Lire("HKCU", @"Software\Microsoft\DirectX\UserGpuPreferences", "DirectXUserGlobalSettings"));

        Bouton(Page(f), "Créer un point de restauration").PerformClick();
        Pomper(() => Textes(Page(f)).Contains("\nPoint de restauration créé.\n"));
    }
}
