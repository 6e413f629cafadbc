namespace BoostFacile;

/// <summary>Un texte sur toute la largeur, qui passe à la ligne ; sa hauteur suit son texte.</summary>
internal class Paragraphe : Label, IAjustable
{
    public Paragraphe(string texte, Color? couleur = null)
    {
        AutoSize = false;
        ForeColor = couleur ?? Theme.TexteDoux;
        Margin = new Padding(0, 0, 0, Theme.S(10));
        Text = texte;
    }

    public void Ajuster(int largeur)
    {
        Width = largeur;
        Mesurer();
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        Mesurer();
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        Mesurer();
    }

    /// <summary>
    /// An empty text takes no height, so the result labels stay invisible until written. The text is
    /// measured on the screen, where it is drawn: under Mono, measured elsewhere, a line with a glyph
    /// from another font comes out too short, and a label too short for its line draws nothing.
    /// </summary>
    private void Mesurer()
    {
        using Graphics ecran = Graphics.FromHwnd(IntPtr.Zero);
        Height = Text == "" ? 0
            : TextRenderer.MeasureText(ecran, Text, Font, new Size(Math.Max(1, Width), 0), TextFormatFlags.WordBreak).Height;
    }
}
