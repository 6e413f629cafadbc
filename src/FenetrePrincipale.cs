/*
 * Main window of a Windows Forms tool that applies and reverts Windows optimisations, boosts
 * individual games and watches for running games. A fixed left bar of navigation buttons calls
 * Afficher, which rebuilds the chosen page from scratch into the content panel and disposes the
 * old one, so every page shows fresh data from the engine. The engine object carries the
 * optimisation list, applies and restores changes, and holds the saved data that each handler
 * writes back with Enregistrer. A live game detector reports changes from its own thread, which
 * MajModeJeu moves onto the UI thread. A tray icon with a one-second timer lets the window hide
 * while game mode keeps running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BoostFacile;

/// <summary>La fenêtre : une barre à gauche, une grande page au centre.</summary>
public class FenetrePrincipale : Form
{
    /// <summary>
    /// Used as the window title, the tray tooltip when no game is running, and the caption of every
    /// message box and balloon.
    /// </summary>
    private const string NomProgramme = "Boost Facile";

    /// <summary>
    /// Loaded once from the embedded logo.ico resource and shared by the window, the tray icon and
    /// the sidebar logo.
    /// </summary>
    private readonly Icon icone;
    /// <summary>
    /// True when the program starts hidden; SetVisibleCore reads it to keep the first show from
    /// displaying the window.
    /// </summary>
    private readonly bool demarrageCache;
    /// <summary>
    /// Set only by the tray menu's quit item, so that OnFormClosing lets the close go through even
    /// while game mode is active.
    /// </summary>
    private bool quitter;

    /// <summary>
    /// These controls start as null! and are recreated on each PageAccueil or PageJeux call. After
    /// a page switch they refer to disposed controls, which is why the update methods check
    /// IsDisposed.
    /// </summary>
    private Label lblScore = null!;
    private Label lblCpu = null!;
    private Label lblRam = null!;
    private Label lblResultat = null!;
    private Jauge jaugeScore = null!;
    private Jauge jaugeCpu = null!;
    private Jauge jaugeRam = null!;
    private GrosBouton grosBouton = null!;
    private Label lblModeJeu = null!;

    /// <summary>
    /// The engine lists every optimisation, applies and restores them, and holds the saved data
    /// (Donnees) that most handlers change and then save.
    /// </summary>
    private readonly Moteur moteur = new Moteur();
    private readonly ModeJeuEnDirect modeJeu = new ModeJeuEnDirect();

    /// <summary>
    /// The page area; Afficher swaps its single child each time the page changes.
    /// </summary>
    private readonly Panel contenu = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Fond };
    private readonly Panel barreGauche = new Panel { Dock = DockStyle.Left, BackColor = Theme.Barre };
    /// <summary>
    /// Pairs each sidebar button with its page key so Afficher can highlight the button of the page
    /// being shown.
    /// </summary>
    private readonly List<(Button bouton, string page)> nav = new List<(Button, string)>();
    /// <summary>
    /// Tray icon, shown for the window's whole life and hidden again in OnFormClosing.
    /// </summary>
    private readonly NotifyIcon zone = new NotifyIcon();
    /// <summary>
    /// UI-thread timer firing every second. Afficher enables it only while the home page is shown,
    /// and each tick refreshes the CPU and memory gauges.
    /// </summary>
    private readonly System.Windows.Forms.Timer direct = new System.Windows.Forms.Timer { Interval = 1000 };

    /// <summary>
    /// Empty until the first Afficher call; Montrer falls back to the home page while it is empty.
    /// </summary>
    private string pageActuelle = "";
    /// <summary>
    /// Filled by ChargerJeux and handed to the detector, so the Mes jeux page and game mode share
    /// the same list.
    /// </summary>
    private List<Jeu> jeux = new List<Jeu>();

    /// <summary>
    /// Sets up the window, the tray icon and the detector. It then loads the games before game mode
    /// may start, and shows the home page last because that page needs the engine and the timer
    /// ready.
    /// </summary>
    public FenetrePrincipale(bool cache)
    {
        demarrageCache = cache;
        // The scale must be known before any Theme.S call below. Automatic scaling is turned off
        // because every size is scaled by hand. The screen's DPI is read without creating the
        // window's handle, which SetVisibleCore needs still absent for a hidden start.
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) { Theme.Echelle = g.DpiX / 96f; }
        // The icon stream is read from the assembly's embedded resource named logo.ico.
        icone = new Icon(typeof(FenetrePrincipale).Assembly.GetManifestResourceStream("logo.ico")!);

        Text = NomProgramme;
        Icon = icone;
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Theme.Fond;
        ForeColor = Theme.Texte;
        Font = Theme.Police(9.5f);
        Size = new Size(Theme.S(1080), Theme.S(720));
        MinimumSize = new Size(Theme.S(820), Theme.S(560));
        StartPosition = FormStartPosition.CenterScreen;

        // The fill panel is added before the left-docked bar. WinForms docks controls from the end
        // of the collection first, so the bar takes its width and the content fills what is left.
        ConstruireBarreGauche();
        Controls.Add(contenu);
        Controls.Add(barreGauche);

        // Zone de notification
        zone.Icon = icone;
        zone.Text = NomProgramme;
        // Kept visible even when the window is hidden, so the tray menu stays the way back into
        // the program.
        zone.Visible = true;
        ContextMenuStrip menu = new ContextMenuStrip();
        menu.Items.Add("Ouvrir Boost Facile", null, (_, _) => Montrer());
        // quitter is set before Close so OnFormClosing stops the detector instead of just hiding
        // the window.
        menu.Items.Add("Quitter", null, (_, _) => { quitter = true; Close(); });
        zone.ContextMenuStrip = menu;
        zone.DoubleClick += (_, _) => Montrer();

        // Raised by the detector whenever the running game changes. A balloon is shown only when a
        // game has started, and MajModeJeu marshals itself to the UI thread.
        modeJeu.Change += () =>
        {
            // Envoi sur l'interface depuis le thread du détecteur.
            if (modeJeu.JeuEnCours != null)
            {
                zone.ShowBalloonTip(3000, NomProgramme, modeJeu.JeuEnCours.Nom + " est boosté !", ToolTipIcon.Info);
            }
            MajModeJeu();
        };

        direct.Tick += (_, _) => MajDirect();

        // The result is dropped here. This call comes before the first reading that MajDirect
        // takes when the home page is shown below.
        Outils.OccupationProcesseur();

        // The game list must reach the detector before Demarrer, otherwise game mode would start
        // with an empty list.
        ChargerJeux();
        // Game mode restarts on launch when it was left on, since the switch on the Mes jeux page
        // saves its state.
        if (moteur.Donnees.ModeJeu)
        {
            modeJeu.Demarrer();
        }
        // Builds the home page and enables the live timer, because Afficher ties the timer to this
        // page.
        Afficher("accueil");
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // The dark title bar needs the native window handle, so it is applied as soon as the
        // handle exists.
        Theme.BarreTitreSombre(Handle);
    }

    /// <summary>
    /// On a hidden start, the first request to show (for example from Application.Run) creates the
    /// handle and is turned into a hide. The handle must exist so that BeginInvoke from the
    /// detector thread works. Once the handle exists, later calls pass through, so Montrer can show
    /// the window.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
        // Démarrage avec Windows : créée mais jamais montrée.
        if (demarrageCache && !IsHandleCreated)
        {
            CreateHandle();
            value = false;
        }
        base.SetVisibleCore(value);
    }

    /// <summary>
    /// Brings the window back from the tray or the taskbar. It rebuilds the current page so the
    /// data is fresh and the timer is turned back on when the home page is current.
    /// </summary>
    public void Montrer()
    {
        Show();
        if (WindowState == FormWindowState.Minimized)
        {
            WindowState = FormWindowState.Normal;
        }
        Activate();
        Afficher(pageActuelle == "" ? "accueil" : pageActuelle);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Hides instead of closing only when all three hold: the close was not asked for through
        // the tray, game mode is running, and the user closed the window. A Windows shutdown or
        // the tray's quit item always closes for real.
        if (!quitter && modeJeu.Actif && e.CloseReason == CloseReason.UserClosing)
        {
            // Le Mode Jeu continue en arrière-plan quand on ferme la fenêtre.
            e.Cancel = true;
            Hide();
            zone.ShowBalloonTip(3000, NomProgramme,
                "Le Mode Jeu continue de surveiller tes jeux ici.", ToolTipIcon.Info);
            return;
        }
        // A real close stops the detector and hides the tray icon so it does not linger in the
        // notification area after exit.
        modeJeu.Arreter();
        zone.Visible = false;
        base.OnFormClosing(e);
    }

    // ------------------------------------------------------------------
    // Navigation et affichage
    // ------------------------------------------------------------------

    private void ConstruireBarreGauche()
    {
        // Every size passes through Theme.S, because automatic scaling is off and the DPI factor
        // was set in the constructor.
        barreGauche.Width = Theme.S(210);

        PictureBox logo = new PictureBox
        {
            Image = new Icon(icone, Theme.S(40), Theme.S(40)).ToBitmap(),
            SizeMode = PictureBoxSizeMode.Zoom,
            Bounds = new Rectangle(Theme.S(20), Theme.S(22), Theme.S(40), Theme.S(40)),
        };
        Label nom = new Label
        {
            Text = "Boost\nFacile",
            Font = Theme.Police(12f, FontStyle.Bold),
            ForeColor = Theme.Texte,
            Bounds = new Rectangle(Theme.S(68), Theme.S(18), Theme.S(130), Theme.S(50)),
            TextAlign = ContentAlignment.MiddleLeft,
        };
        barreGauche.Controls.Add(logo);
        barreGauche.Controls.Add(nom);

        // Buttons start below the logo and are 42 units tall with a 6-unit gap, hence the step of
        // 48. For example, at 100 % scale the second button sits at y = 144.
        int y = Theme.S(96);
        foreach ((string libelle, string page) in new[]
        {
            ("⚡   Accueil", "accueil"),
            ("⚙   Optimisations", "optimisations"),
            ("🎮   Mes jeux", "jeux"),
            ("↺   Restaurer", "restaurer"),
        })
        {
            Button b = new Button
            {
                Text = libelle,
                TextAlign = ContentAlignment.MiddleLeft,
                FlatStyle = FlatStyle.Flat,
                Font = Theme.Police(10.5f),
                ForeColor = Theme.TexteDoux,
                BackColor = Theme.Barre,
                Cursor = Cursors.Hand,
                Bounds = new Rectangle(Theme.S(12), y, Theme.S(186), Theme.S(42)),
                Padding = new Padding(Theme.S(10), 0, 0, 0),
                UseVisualStyleBackColor = false,
            };
            b.FlatAppearance.BorderSize = 0;
            b.FlatAppearance.MouseOverBackColor = Theme.Carte;
            b.FlatAppearance.MouseDownBackColor = Theme.CarteSurvol;
            // The deconstructed page variable is new on each iteration, so each button opens its
            // own page.
            b.Click += (_, _) => Afficher(page);
            barreGauche.Controls.Add(b);
            nav.Add((b, page));
            y += Theme.S(48);
        }

        Label version = new Label
        {
            Text = "Version " + Application.ProductVersion.Split('+')[0],
            ForeColor = Theme.TexteDoux,
            Font = Theme.Police(8.5f),
            Dock = DockStyle.Bottom,
            Height = Theme.S(36),
            TextAlign = ContentAlignment.MiddleCenter,
        };
        barreGauche.Controls.Add(version);
    }

    /// <summary>
    /// Rebuilds the requested page from scratch on each call, including a call for the page already
    /// shown, so navigation also acts as a refresh. Unknown keys fall back to the home page.
    /// </summary>
    private void Afficher(string page)
    {
        pageActuelle = page;
        foreach ((Button bouton, string p) in nav)
        {
            bool actif = p == page;
            bouton.BackColor = actif ? Theme.Carte : Theme.Barre;
            bouton.ForeColor = actif ? Theme.Texte : Theme.TexteDoux;
            bouton.Font = Theme.Police(10.5f, actif ? FontStyle.Bold : FontStyle.Regular);
        }
        // The gauges only exist on the home page, so the timer stops on every other page.
        direct.Enabled = page == "accueil";

        Control nouvelle = page switch
        {
            "optimisations" => PageOptimisations(),
            "jeux" => PageJeux(),
            "restaurer" => PageRestaurer(),
            _ => PageAccueil(),
        };

        // The new page is added before the old one is removed, and all of it happens under
        // SuspendLayout so the panel lays out once. Disposing the old page also disposes its
        // labels and gauges, which the IsDisposed checks elsewhere rely on.
        contenu.SuspendLayout();
        List<Control> anciens = contenu.Controls.Cast<Control>().ToList();
        contenu.Controls.Add(nouvelle);
        foreach (Control c in anciens)
        {
            contenu.Controls.Remove(c);
            c.Dispose();
        }
        contenu.ResumeLayout();

        if (page == "accueil")
        {
            // Fills the gauges right away instead of leaving them empty until the first tick a
            // second later.
            MajDirect();
        }
    }

    /// <summary>
    /// Builds an empty card of the given height, with a scaled 12-unit gap below it.
    /// </summary>
    private static Panel Carte(int hauteur) => new Panel
    {
        BackColor = Theme.Carte,
        Height = hauteur,
        Margin = new Padding(0, 0, 0, Theme.S(12)),
    };

    private void Erreur(string quoi, Exception ex)
    {
        // Shows the caller's sentence, a blank line, and then the exception message.
        MessageBox.Show(this, quoi + "\n\n" + ex.Message, NomProgramme,
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    // ------------------------------------------------------------------
    // Page d'accueil
    // ------------------------------------------------------------------

    private Control PageAccueil()
    {
        // Building this page reassigns the home-page fields (score, gauges, big button, result
        // label) to new controls.
        Liste page = new Liste();
        page.Controls.Add(new Titre("Prêt à jouer ?", 20, 4));
        page.Controls.Add(new Paragraphe(
            "Boost Facile règle Windows pour les jeux : plus d'images par seconde, moins de latence. " +
            "Chaque changement est sauvegardé et peut être annulé en un clic."));

        // Carte du gros bouton + score
        CarteAccueil carte = new CarteAccueil();
        grosBouton = new GrosBouton { Text = "BOOST", Sous = "tout optimiser" };
        // Each rebuild creates a new big button; only the latest one is held in the field that
        // ToutOptimiser and MajScore use.
        grosBouton.Click += (_, _) => ToutOptimiser();

        lblScore = new Label
        {
            Font = Theme.Police(15f, FontStyle.Bold),
            ForeColor = Theme.Texte,
            AutoSize = true,
            BackColor = Theme.Carte,
        };
        Label explication = new Label
        {
            Font = Theme.Police(9.5f),
            ForeColor = Theme.TexteDoux,
            AutoSize = false,
            BackColor = Theme.Carte,
            Text = "Le bouton applique les optimisations recommandées. " +
                   "Les optimisations avancées se règlent une à une dans « Optimisations ».",
        };
        jaugeScore = new Jauge { BackColor = Theme.Carte };

        lblCpu = new Label { ForeColor = Theme.TexteDoux, AutoSize = true, BackColor = Theme.Carte };
        lblRam = new Label { ForeColor = Theme.TexteDoux, AutoSize = true, BackColor = Theme.Carte };
        jaugeCpu = new Jauge { Couleur = Theme.Vert, BackColor = Theme.Carte };
        jaugeRam = new Jauge { Couleur = Theme.Jaune, BackColor = Theme.Carte };

        carte.Remplir(new Control[] { grosBouton, lblScore, explication, jaugeScore, lblCpu, jaugeCpu, lblRam, jaugeRam });
        page.Controls.Add(carte);
        // Must come after the score label, score gauge and big button are created, because
        // MajScore writes to all three.
        MajScore();

        // Le PC
        page.Controls.Add(new Titre("Ton PC"));
        (double gigaoctets, int pourcentage) memoire = Outils.Memoire();
        foreach ((string infoTitre, string valeur) in new[]
        {
            ("Processeur", Outils.Processeur()),
            ("Carte graphique", Outils.CarteGraphique()),
            ("Mémoire", $"{memoire.gigaoctets:0.#} Go"),
            ("Système", Outils.Windows()),
        })
        {
            page.Controls.Add(new Ligne(infoTitre, valeur));
        }

        // Outils rapides
        page.Controls.Add(new Titre("Outils rapides"));
        // One result line shared by all five tool buttons, so whichever action finishes last shows
        // its text.
        lblResultat = new Paragraphe("", Theme.Vert);

        page.Controls.Add(new Rangee(
            BoutonOutil("Libérer la mémoire", Outils.LibererMemoire),
            BoutonOutil("Nettoyer les fichiers temporaires", Outils.NettoyerTemporaires),
            BoutonOutil("Vider le cache DNS", Outils.ViderDns),
            BoutonOutil("Tester mon ping", Outils.TestPing),
            BoutonOutil("Créer un point de restauration", Outils.PointDeRestauration)));
        page.Controls.Add(lblResultat);

        return page;
    }

    /// <summary>
    /// Disables the button, shows "text…" in grey, runs the action on a thread-pool thread and
    /// shows its returned string in green. If the page was replaced meanwhile, the button is
    /// disposed and nothing more is written.
    /// </summary>
    private Bouton BoutonOutil(string texte, Func<string> action)
    {
        Bouton b = new Bouton(texte);
        b.Click += async (_, _) =>
        {
            b.Enabled = false;
            lblResultat.ForeColor = Theme.TexteDoux;
            lblResultat.Text = texte + "…";
            string resultat = await Task.Run(action);
            if (b.IsDisposed)
            {
                return;
            }
            lblResultat.ForeColor = Theme.Vert;
            lblResultat.Text = resultat;
            b.Enabled = true;
        };
        return b;
    }

    /// <summary>
    /// An optimisation whose check throws counts as inactive. The percentage uses integer division,
    /// so 7 active out of 12 gives 700 / 12 = 58. An empty list gives 0 instead of a division by
    /// zero.
    /// </summary>
    private void MajScore()
    {
        int total = moteur.Optimisations.Count;
        int actives = moteur.Optimisations.Count(o =>
        {
            try { return o.EstActive(moteur); }
            catch { return false; }
        });

        lblScore.Text = $"{actives} sur {total} optimisations actives";
        jaugeScore.Valeur = total == 0 ? 0 : actives * 100 / total;

        // Only recommended (non-advanced) optimisations decide the subtitle. An optimisation whose
        // check throws counts as still to do, which matches the filter in ToutOptimiser.
        bool reste = moteur.Optimisations.Any(o =>
        {
            try { return !o.Avancee && !o.EstActive(moteur); }
            catch { return true; }
        });
        grosBouton.Sous = reste ? "tout optimiser" : "déjà optimisé ✓";
        grosBouton.Invalidate();
    }

    private void MajDirect()
    {
        // Leaves early before the home page has ever been built, or once it has been replaced and
        // its labels disposed.
        if (lblCpu == null || lblCpu.IsDisposed)
        {
            return;
        }
        int cpu = Outils.OccupationProcesseur();
        (double Go, int Pourcent) memoire = Outils.Memoire();

        lblCpu.Text = $"Processeur utilisé : {cpu} %";
        jaugeCpu.Valeur = cpu;
        lblRam.Text = $"Mémoire utilisée : {memoire.Pourcent} %";
        jaugeRam.Valeur = memoire.Pourcent;
    }

    /// <summary>
    /// Collects the recommended optimisations that are not yet active before any await, so the list
    /// stays fixed for the whole run and for the count in the final message.
    /// </summary>
    private async void ToutOptimiser()
    {
        List<Optimisation> aFaire = moteur.Optimisations.Where(o =>
        {
            try { return !o.Avancee && !o.EstActive(moteur); }
            catch { return true; }
        }).ToList();
        if (aFaire.Count == 0)
        {
            MessageBox.Show(this, "Toutes les optimisations recommandées sont déjà actives.",
                NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Disabled so a second click cannot start a parallel run. The finally block turns it back
        // on.
        grosBouton.Enabled = false;
        try
        {
            // Première fois : un point de restauration, proposé une seule fois.
            if (!moteur.Donnees.PointRestaurationPropose)
            {
                // The flag is saved before the question is asked, so the offer appears only once
                // even if the user answers no or the program exits.
                moteur.Donnees.PointRestaurationPropose = true;
                moteur.Donnees.Enregistrer();
                DialogResult rep = MessageBox.Show(this,
                    "Première optimisation : veux-tu d'abord créer un point de restauration de Windows ?\n\n" +
                    "Boost Facile sauvegarde déjà chaque réglage qu'il change, mais c'est une sécurité de plus. " +
                    "(Environ une minute.)",
                    NomProgramme, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (rep == DialogResult.Yes)
                {
                    grosBouton.Sous = "point de restauration…";
                    grosBouton.Invalidate();
                    // Creating a restore point runs off the UI thread. Its result is written only
                    // if the home page's result label still exists.
                    string resultat = await Task.Run(Outils.PointDeRestauration);
                    if (lblResultat != null && !lblResultat.IsDisposed)
                    {
                        lblResultat.Text = resultat;
                    }
                }
            }

            grosBouton.Sous = "optimisation…";
            grosBouton.Invalidate();

            List<string> erreurs = new List<string>();
            // Each optimisation is applied on its own; one that throws is added to the error list
            // and the others still run.
            await Task.Run(() =>
            {
                foreach (Optimisation o in aFaire)
                {
                    try { moteur.Appliquer(o); }
                    catch (Exception ex) { erreurs.Add("• " + o.Titre + " : " + ex.Message); }
                }
            });

            // The restart hint counts every optimisation that was tried, including any that
            // failed.
            bool redem = aFaire.Any(o => o.Redemarrage);
            // The success count is the number tried minus the failures, for example 5 tried with 1
            // error gives "4 optimisation(s) appliquée(s)".
            string message = $"{aFaire.Count - erreurs.Count} optimisation(s) appliquée(s).";
            if (redem)
            {
                message += "\n\nRedémarre ton PC pour que tout soit pris en compte.";
            }
            if (erreurs.Count > 0)
            {
                message += "\n\nCertaines n'ont pas pu être appliquées :\n" + string.Join("\n", erreurs);
            }
            MessageBox.Show(this, message, NomProgramme, MessageBoxButtons.OK,
                erreurs.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
        finally
        {
            // Skipped when the button was disposed because the user left the page during the run,
            // since MajScore would write to disposed controls.
            if (!grosBouton.IsDisposed)
            {
                grosBouton.Enabled = true;
                MajScore();
            }
        }
    }

    // ------------------------------------------------------------------
    // Page des optimisations
    // ------------------------------------------------------------------

    private Control PageOptimisations()
    {
        // One switch per optimisation, grouped under category headings. GroupBy keeps the order in
        // which each category first appears in the engine's list.
        Liste page = new Liste();
        page.Controls.Add(new Titre("Optimisations", 20, 4));
        page.Controls.Add(new Paragraphe(
            "Active ce que tu veux. Chaque interrupteur garde la valeur d'origine : " +
            "le remettre à gauche remet Windows exactement comme avant."));

        foreach (IGrouping<Categorie, Optimisation> categorie in moteur.Optimisations.GroupBy(o => o.Categorie))
        {
            page.Controls.Add(new Titre(Catalogue.NomCategorie(categorie.Key)));
            foreach (Optimisation o in categorie)
            {
                Interrupteur inter = new Interrupteur();
                // If the check throws, the switch keeps its default state.
                try { inter.Actif = o.EstActive(moteur); }
                catch { }

                List<(string, Color)> badges = new List<(string, Color)>();
                if (o.Avancee)
                {
                    badges.Add(("AVANCÉ", Theme.Jaune));
                }
                if (o.Redemarrage)
                {
                    badges.Add(("REDÉMARRAGE", Theme.TexteDoux));
                }
                page.Controls.Add(new Ligne(o.Titre, o.Description, inter, badges.ToArray()));

                // o and inter are new on each iteration, so each switch acts on its own
                // optimisation.
                inter.Bascule += (_, _) => Basculer(o, inter);
            }
        }
        return page;
    }

    /// <summary>
    /// inter.Actif still holds the state from before the click: on means restore, off means apply.
    /// The switch is then set from a fresh EstActive check instead of being flipped, so it shows
    /// the real state even after a failure. If the check throws, the switch shows off.
    /// </summary>
    private void Basculer(Optimisation o, Interrupteur inter)
    {
        Cursor = Cursors.WaitCursor;
        try
        {
            if (inter.Actif)
            {
                moteur.Restaurer(o);
            }
            else
            {
                moteur.Appliquer(o);
            }
        }
        catch (Exception ex)
        {
            Erreur(inter.Actif ? "Impossible d'annuler cette optimisation." :
                                 "Impossible d'appliquer cette optimisation.", ex);
        }
        finally
        {
            Cursor = Cursors.Default;
        }

        try { inter.Actif = o.EstActive(moteur); }
        catch { inter.Actif = false; }

        // The restart balloon appears only when the optimisation ended up active and needs a
        // restart.
        if (inter.Actif && o.Redemarrage)
        {
            zone.ShowBalloonTip(3000, NomProgramme,
                "Redémarre ton PC pour que « " + o.Titre + " » prenne effet.", ToolTipIcon.Info);
        }
    }

    // ------------------------------------------------------------------
    // Page « Mes jeux »
    // ------------------------------------------------------------------

    private void ChargerJeux()
    {
        // Rescans the games from the saved data (chosen exes, games added by hand) and gives the
        // new list to the detector. It is called at start and after any change to the games.
        jeux = Detection.Tous(moteur.Donnees);
        modeJeu.DefinirJeux(jeux);
    }

    private Control PageJeux()
    {
        Liste page = new Liste();
        page.Controls.Add(new Titre("Mes jeux", 20, 4));

        // Flips game mode and saves the new state, so the constructor restarts it on the next
        // launch. The switch and the status line are then set from the detector's actual state.
        Interrupteur interMode = new Interrupteur { Actif = modeJeu.Actif };
        interMode.Bascule += (_, _) =>
        {
            if (modeJeu.Actif) { modeJeu.Arreter(); } else { modeJeu.Demarrer(); }
            moteur.Donnees.ModeJeu = modeJeu.Actif;
            moteur.Donnees.Enregistrer();
            interMode.Actif = modeJeu.Actif;
            MajModeJeu();
        };
        page.Controls.Add(new Ligne("Mode Jeu en direct",
            "Quand un de tes jeux démarre, il passe en priorité haute, la mémoire est libérée et les navigateurs, " +
            "OneDrive, Spotify… passent en priorité basse. Tout revient à la normale quand tu fermes le jeu. " +
            "Discord n'est jamais ralenti.", interMode));

        // After the change, the switch is set from a fresh check rather than from what was asked.
        Interrupteur interDemarrage = new Interrupteur { Actif = Outils.DemarreAvecWindows() };
        interDemarrage.Bascule += (_, _) =>
        {
            Outils.DemarrerAvecWindows(!interDemarrage.Actif);
            interDemarrage.Actif = Outils.DemarreAvecWindows();
        };
        page.Controls.Add(new Ligne("Démarrer avec Windows",
            "Boost Facile s'ouvre discrètement dans la zone de notification pour que le Mode Jeu soit toujours prêt.",
            interDemarrage));

        // Recreated with the page. MajModeJeu fills it now and whenever the detector reports a
        // change.
        lblModeJeu = new Paragraphe("", Theme.Vert);
        page.Controls.Add(lblModeJeu);
        MajModeJeu();

        Bouton ajouter = new Bouton("Ajouter un jeu…");
        ajouter.Click += (_, _) => AjouterJeu();
        Bouton actualiser = new Bouton("Actualiser la liste");
        // Rescans first, then rebuilds this page so the count and rows match the new list.
        actualiser.Click += (_, _) => { ChargerJeux(); Afficher("jeux"); };
        page.Controls.Add(new Rangee(ajouter, actualiser));

        page.Controls.Add(new Titre($"Jeux trouvés ({jeux.Count})"));
        page.Controls.Add(new Paragraphe(
            "« Boost » donne au jeu une priorité haute permanente et la carte graphique la plus puissante " +
            "(utile sur les portables à deux cartes)."));

        if (jeux.Count == 0)
        {
            page.Controls.Add(new Paragraphe(
                "Aucun jeu trouvé dans Steam, Epic Games ou GOG. Utilise « Ajouter un jeu… » pour choisir son fichier .exe.",
                Theme.Jaune));
        }

        foreach (Jeu j in jeux)
        {
            FlowLayoutPanel commandes = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false,
                BackColor = Theme.Carte,
                Margin = new Padding(0),
            };
            Bouton choisirExe = new Bouton("Choisir l'exe…") { Margin = new Padding(0, Theme.S(1), Theme.S(14), 0) };
            Label lblBoost = new Label
            {
                Text = "Boost",
                ForeColor = Theme.TexteDoux,
                AutoSize = true,
                Margin = new Padding(0, Theme.S(8), Theme.S(6), 0),
            };
            // Without a known exe there is nothing to boost, so the switch is disabled and keeps
            // its default state.
            Interrupteur inter = new Interrupteur { Enabled = j.Exe != null, Margin = new Padding(0, Theme.S(3), 0, 0) };
            commandes.Controls.AddRange(new Control[] { choisirExe, lblBoost, inter });

            if (j.Exe != null)
            {
                try { inter.Actif = Moteur.OptimisationJeu(j).EstActive(moteur); }
                catch { }
            }

            // The subtitle shows the game's source and its exe path, or a prompt to pick the exe
            // by hand when none was found.
            string sous = j.Source + "  •  " + (j.Exe ?? "exe introuvable : choisis-le à la main");
            Ligne ligne = new Ligne(j.Nom, sous, commandes);

            // Only games added by hand can be removed. Their Retirer button is moved to the front
            // of the row.
            if (j.Source == "Ajouté")
            {
                Bouton retirer = new Bouton("Retirer") { Margin = new Padding(0, Theme.S(1), Theme.S(8), 0) };
                retirer.Click += (_, _) => RetirerJeu(j);
                commandes.Controls.Add(retirer);
                commandes.Controls.SetChildIndex(retirer, 0);
            }

            page.Controls.Add(ligne);

            // Same rule as Basculer: the switch's old state picks restore or apply, and a fresh
            // check then sets what it shows.
            inter.Bascule += (_, _) =>
            {
                Optimisation o = Moteur.OptimisationJeu(j);
                try
                {
                    if (inter.Actif) { moteur.Restaurer(o); }
                    else { moteur.Appliquer(o); }
                }
                catch (Exception ex)
                {
                    Erreur("Impossible de changer le boost de ce jeu.", ex);
                }
                try { inter.Actif = o.EstActive(moteur); }
                catch { }
            };

            // Picking a new exe first removes any saved boost kept for the old exe; if that fails
            // the new choice is dropped. Otherwise the choice is stored under the game's key,
            // which replaces an earlier choice, and then the list and page are rebuilt.
            choisirExe.Click += (_, _) =>
            {
                using OpenFileDialog d = new OpenFileDialog
                {
                    Filter = "Programmes (*.exe)|*.exe",
                    Title = "Exe de " + j.Nom,
                    InitialDirectory = j.Dossier,
                };
                if (d.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Boosté sur l'ANCIEN exe : on le retire proprement d'abord.
                if (j.Exe != null && moteur.ASauvegarde(Moteur.IdJeu(j.Exe)))
                {
                    try { moteur.RestaurerParId(Moteur.IdJeu(j.Exe)); }
                    catch (Exception ex) { Erreur("Impossible de retirer le boost de l'ancien exe.", ex); return; }
                }
                moteur.Donnees.ExeChoisis[j.Cle] = d.FileName;
                moteur.Donnees.Enregistrer();
                ChargerJeux();
                Afficher("jeux");
            };
        }
        return page;
    }

    /// <summary>
    /// The game's name defaults to the file name without extension. It is replaced by the exe's
    /// product name when that is readable and not empty, and a failure to read the version info
    /// keeps the file name.
    /// </summary>
    private void AjouterJeu()
    {
        using OpenFileDialog d = new OpenFileDialog
        {
            Filter = "Programmes (*.exe)|*.exe",
            Title = "Choisis l'exe du jeu",
        };
        if (d.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        string nom = Path.GetFileNameWithoutExtension(d.FileName);
        try
        {
            string? produit = FileVersionInfo.GetVersionInfo(d.FileName).ProductName;
            if (!string.IsNullOrEmpty(produit))
            {
                nom = produit;
            }
        }
        catch { }

        moteur.Donnees.JeuxAjoutes.Add(new JeuAjoute { Nom = nom, Exe = d.FileName });
        moteur.Donnees.Enregistrer();
        ChargerJeux();
        Afficher("jeux");
    }

    /// <summary>
    /// Removes the game's saved boost first and stops if that fails. It then drops every hand-added
    /// entry whose exe path matches, ignoring case, and rebuilds the page.
    /// </summary>
    private void RetirerJeu(Jeu j)
    {
        if (j.Exe != null && moteur.ASauvegarde(Moteur.IdJeu(j.Exe)))
        {
            try { moteur.RestaurerParId(Moteur.IdJeu(j.Exe)); }
            catch (Exception ex) { Erreur("Impossible de retirer le boost de ce jeu.", ex); return; }
        }
        moteur.Donnees.JeuxAjoutes.RemoveAll(a => string.Equals(a.Exe, j.Exe, StringComparison.OrdinalIgnoreCase));
        moteur.Donnees.Enregistrer();
        ChargerJeux();
        Afficher("jeux");
    }

    private void MajModeJeu()
    {
        // The detector calls this from its own thread. BeginInvoke queues the same method on the
        // UI thread and returns at once, which needs the window's handle (see SetVisibleCore).
        if (InvokeRequired)
        {
            BeginInvoke(new Action(MajModeJeu));
            return;
        }
        // The tray tooltip is updated whether or not any page is shown.
        zone.Text = modeJeu.JeuEnCours != null
            ? NomProgramme + " — " + modeJeu.JeuEnCours.Nom + " boosté"
            : NomProgramme;

        // The status line exists only while the Mes jeux page is shown.
        if (lblModeJeu == null || lblModeJeu.IsDisposed)
        {
            return;
        }
        lblModeJeu.ForeColor = modeJeu.JeuEnCours != null ? Theme.Vert : Theme.TexteDoux;
        // Three states: game mode stopped, a game running and boosted, or waiting for a game.
        lblModeJeu.Text = !modeJeu.Actif
            ? "Mode Jeu en direct : arrêté."
            : modeJeu.JeuEnCours != null
                ? "🎮  " + modeJeu.JeuEnCours.Nom + " est en cours : boost actif."
                : "Mode Jeu en direct : en attente d'un jeu…";
    }

    // ------------------------------------------------------------------
    // Page « Restaurer »
    // ------------------------------------------------------------------

    private Control PageRestaurer()
    {
        Liste page = new Liste();
        page.Controls.Add(new Titre("Restaurer", 20, 4));
        page.Controls.Add(new Paragraphe(
            "Avant chaque changement, Boost Facile garde la valeur d'origine. Ici, tu peux tout remettre comme avant, " +
            "une chose à la fois ou tout d'un coup."));

        // Read once to build the list and to enable the buttons; the restore-all handler reads the
        // list again when clicked.
        List<string> sauvegardes = moteur.Sauvegardes();

        // Disabled when nothing has been saved.
        Bouton tout = new Bouton("Tout restaurer", primaire: true) { Enabled = sauvegardes.Count > 0 };
        tout.Click += (_, _) =>
        {
            if (MessageBox.Show(this, "Remettre tous les réglages d'origine ?", NomProgramme,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            Cursor = Cursors.WaitCursor;
            int echecs = 0;
            // Each saved change is restored on its own, and a failure only adds to the count. The
            // failed changes stay saved, as the message says, and the page is rebuilt afterwards.
            foreach (string id in moteur.Sauvegardes())
            {
                try { moteur.RestaurerParId(id); }
                catch { echecs++; }
            }
            Cursor = Cursors.Default;
            MessageBox.Show(this, echecs == 0
                ? "Tout est revenu comme avant. Redémarre ton PC pour que tout soit pris en compte."
                : $"{echecs} changement(s) n'ont pas pu être annulé(s) : ils restent dans la liste. Redémarre ton PC pour que le reste soit pris en compte.",
                NomProgramme, MessageBoxButtons.OK, echecs == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            Afficher("restaurer");
        };
        Bouton point = new Bouton("Créer un point de restauration");
        Paragraphe resultat = new Paragraphe("", Theme.Vert);
        // Runs off the UI thread like the home-page tools, but writes to this page's own result
        // line. It stops if that line was disposed by a page change.
        point.Click += async (_, _) =>
        {
            point.Enabled = false;
            resultat.Text = "Création du point de restauration… (environ une minute)";
            string r = await Task.Run(Outils.PointDeRestauration);
            if (resultat.IsDisposed)
            {
                return;
            }
            resultat.Text = r;
            point.Enabled = true;
        };

        Bouton panneau = new Bouton("Ouvrir la restauration de Windows");
        panneau.Click += (_, _) =>
        {
            // Opens Windows' restore tool through the shell; a failure to start it is ignored.
            try { Process.Start(new ProcessStartInfo("rstrui.exe") { UseShellExecute = true }); }
            catch { }
        };

        page.Controls.Add(new Rangee(tout, point, panneau));
        page.Controls.Add(resultat);

        page.Controls.Add(new Titre($"Changements sauvegardés ({sauvegardes.Count})"));
        if (sauvegardes.Count == 0)
        {
            page.Controls.Add(new Paragraphe("Aucun changement pour l'instant : Windows est tel quel."));
        }

        foreach (string id in sauvegardes)
        {
            // Shows the saved title, or the raw id when there is none.
            string nom = moteur.Donnees.Titres.TryGetValue(id, out string? t) ? t : id;
            int valeurs = moteur.Donnees.Registre.TryGetValue(id, out List<ValeurSauvee>? registre) ? registre.Count : 0;
            // For example, 3 saved values give "3 valeur(s) d'origine gardée(s).", and none gives
            // the generic line.
            string sous = valeurs > 0 ? $"{valeurs} valeur(s) d'origine gardée(s)." : "Réglage d'origine gardé.";

            Bouton unBouton = new Bouton("Restaurer") { Margin = new Padding(0) };
            // Restores this one change, then rebuilds the page even after an error, so the list
            // matches what is still saved.
            unBouton.Click += (_, _) =>
            {
                try { moteur.RestaurerParId(id); }
                catch (Exception ex) { Erreur("Impossible de restaurer.", ex); }
                Afficher("restaurer");
            };
            page.Controls.Add(new Ligne(nom, sous, unBouton));
        }
        return page;
    }
}
