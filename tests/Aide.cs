using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoostFacile.Tests;

/// <summary>
/// Base of every test: an empty registry, no data file and no stand-in state; the windows that a
/// test opens are closed after it. Message boxes and file dialogs are answered by Repondre.
/// </summary>
public abstract class Propre : IDisposable
{
    protected static readonly string Home = Environment.GetEnvironmentVariable("HOME")!;
    protected readonly List<string> Messages = new();
    private readonly List<FenetrePrincipale> fenetres = new();
    private readonly System.Windows.Forms.Timer dialogues = new() { Interval = 50 };
    private readonly Queue<string> reponses = new();

    protected Propre()
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        foreach (RegistryKey ruche in new[] { Registry.CurrentUser, Registry.LocalMachine })
            foreach (string sous in ruche.GetSubKeyNames()) ruche.DeleteSubKeyTree(sous);
        foreach (string d in new[] { ".local/share/BoostFacile", ".windows", "essai" })
            if (Directory.Exists(Path.Combine(Home, d))) Directory.Delete(Path.Combine(Home, d), true);
        // Mono's file dialog opens on the desktop folder when it has no other.
        Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
        dialogues.Tick += (_, _) => RepondreAuDialogue();
        dialogues.Start();
    }

    public void Dispose()
    {
        dialogues.Dispose();
        foreach (FenetrePrincipale f in fenetres)
        {
            Appeler(f, "OnFormClosing", new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
            f.Dispose();
        }
    }

    protected FenetrePrincipale Fenetre(bool cache = false)
    {
        FenetrePrincipale f = new(cache);
        fenetres.Add(f);
        f.Show();
        return f;
    }

    /// <summary>A new folder under HOME, made with its parents.</summary>
    protected static string Dossier(params string[] chemin) =>
        Directory.CreateDirectory(Path.Combine(new[] { Home, "essai" }.Concat(chemin).ToArray())).FullName;

    /// <summary>A file of this many bytes, its folder made; a copy of a native program if modele is given.</summary>
    protected static string Fichier(string chemin, int octets, string? modele = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(chemin)!);
        if (modele == null) File.WriteAllBytes(chemin, new byte[octets]);
        else File.Copy(modele, chemin);
        return chemin;
    }

    /// <summary>Shows a page as its sidebar button does, and returns it.</summary>
    protected static Control Afficher(FenetrePrincipale f, string page)
    {
        Appeler(f, "Afficher", page);
        return Page(f);
    }

    /// <summary>The page shown in the window's content panel.</summary>
    protected static Control Page(FenetrePrincipale f) => Champ<Panel>(f, "contenu").Controls[0];

    /// <summary>
    /// Answers the dialogs to come, in order: a message box by the text of a button ("Yes", "OK"),
    /// a file dialog by a path. The text of each message box goes to Messages. A dialog with no
    /// answer left is closed, so that a test fails instead of waiting for ever.
    /// </summary>
    protected void Repondre(params string[] reponses)
    {
        foreach (string r in reponses) this.reponses.Enqueue(r);
    }

    private void RepondreAuDialogue()
    {
        Form? d = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
        if (d == null) return;
        string? reponse = reponses.Count > 0 ? reponses.Dequeue() : null;
        if (d.GetType().Name != "DialogForm") Messages.Add(Champ<string>(d, "msgbox_text"));
        // The answer is given once this tick is over, so that a dialog it opens is answered too.
        d.BeginInvoke(new Action(() =>
        {
            if (reponse == null) d.Close();
            else if (d.GetType().Name != "DialogForm") Tous<Button>(d).First(b => b.Text == reponse).PerformClick();
            else
            {
                object dialogue = Champ<object>(d, "owner");
                Champ<ComboBox>(dialogue, "fileNameComboBox").Text = reponse;
                Champ<Button>(dialogue, "openSaveButton").PerformClick();
            }
        }));
    }

    /// <summary>Runs the message loop until fini holds, for at most ten seconds.</summary>
    protected static void Pomper(Func<bool> fini)
    {
        DateTime limite = DateTime.Now.AddSeconds(10);
        while (!fini() && DateTime.Now < limite)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(fini());
    }

    protected static object? Appeler(object o, string nom, params object[] args)
    {
        Type t = o as Type ?? o.GetType();
        MethodInfo m = t.GetMethod(nom, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!;
        try { return m.Invoke(o is Type ? null : o, args); }
        catch (TargetInvocationException e) { throw e.InnerException!; }
    }

    protected static T Champ<T>(object o, string nom)
    {
        for (Type? t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(nom, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) is { } f)
                return (T)f.GetValue(o)!;
        throw new MissingFieldException(nom);
    }

    protected static IEnumerable<T> Tous<T>(Control c) =>
        c.Controls.Cast<Control>().SelectMany(e => (e is T t ? new[] { t } : []).Concat(Tous<T>(e)));

    /// <summary>Every text on a page, in order, to look for what it shows.</summary>
    protected static string Textes(Control c) => string.Join("\n", Tous<Control>(c).Select(e => e.Text));

    /// <summary>Whether the control, painted now, shows anything on the screen but its background.</summary>
    protected static bool Dessine(Control c)
    {
        c.Refresh();
        Rectangle r = c.RectangleToScreen(c.ClientRectangle);
        using Bitmap b = new(r.Width, r.Height);
        using (Graphics g = Graphics.FromImage(b)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
        return Enumerable.Range(0, b.Width * b.Height).Any(i => b.GetPixel(i % b.Width, i / b.Width) != b.GetPixel(0, 0));
    }

    /// <summary>The card row whose texts hold this one.</summary>
    internal static Ligne Ligne(Control page, string texte) => Tous<Ligne>(page).First(l => Textes(l).Contains(texte));

    internal static Bouton Bouton(Control c, string texte) => Tous<Bouton>(c).First(b => b.Text == texte);

    /// <summary>A click on a switch, as the user makes it.</summary>
    internal static void Cliquer(Interrupteur i) => Appeler(i, "OnClick", EventArgs.Empty);
}
