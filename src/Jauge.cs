namespace BoostFacile;

/// <summary>Une barre horizontale de 0 à 100.</summary>
internal class Jauge : Control
{
    private int valeur;
    private Color couleur = Theme.Accent;

    public Jauge()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
    }

    public int Valeur
    {
        get => valeur;
        set { valeur = Math.Clamp(value, 0, 100); Invalidate(); }
    }

    public Color Couleur
    {
        get => couleur;
        set { couleur = value; Invalidate(); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        using SolidBrush fond = new SolidBrush(Theme.Bordure);
        using SolidBrush plein = new SolidBrush(couleur);
        e.Graphics.FillRectangle(fond, ClientRectangle);
        e.Graphics.FillRectangle(plein, 0, 0, Width * valeur / 100, Height);
    }
}
