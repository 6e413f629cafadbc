using System.Runtime.InteropServices;

namespace BoostFacile;

/// <summary>Couleurs, police et échelle de l'interface (thème sombre).</summary>
internal static class Theme
{
    public static readonly Color Fond = Color.FromArgb(17, 19, 25);
    public static readonly Color Barre = Color.FromArgb(11, 13, 18);
    public static readonly Color Carte = Color.FromArgb(27, 30, 39);
    public static readonly Color CarteSurvol = Color.FromArgb(39, 43, 56);
    public static readonly Color Bordure = Color.FromArgb(50, 55, 70);
    public static readonly Color Texte = Color.FromArgb(236, 238, 244);
    public static readonly Color TexteDoux = Color.FromArgb(150, 156, 174);
    public static readonly Color Vert = Color.FromArgb(70, 206, 122);
    public static readonly Color Jaune = Color.FromArgb(240, 189, 68);
    /// <summary>Le gros bouton, les boutons principaux, les interrupteurs allumés et la jauge du score.</summary>
    public static readonly Color Accent = Color.FromArgb(104, 90, 255);

    /// <summary>Facteur d'échelle de l'écran (1 à 96 ppp), fixé par la fenêtre principale.</summary>
    public static float Echelle { get; set; } = 1f;

    /// <summary>Une taille mise à l'échelle de l'écran.</summary>
    public static int S(int taille) => (int)Math.Round(taille * Echelle);

    public static Font Police(float taille, FontStyle style = FontStyle.Regular) => new("Segoe UI", taille, style);

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr fenetre, int attribut, ref int valeur, int taille);

    /// <summary>Barre de titre sombre (Windows 10 20H1 et plus) ; ailleurs, rien ne change.</summary>
    public static void BarreTitreSombre(IntPtr fenetre)
    {
        int oui = 1;
        // 20 = DWMWA_USE_IMMERSIVE_DARK_MODE. Without dwmapi (Mono) the call throws and is ignored.
        try { DwmSetWindowAttribute(fenetre, 20, ref oui, sizeof(int)); }
        catch { }
    }
}
