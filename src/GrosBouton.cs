using System.Drawing.Drawing2D;

namespace BoostFacile;

/// <summary>Le gros bouton rond de l'accueil : un grand texte et une petite ligne dessous.</summary>
internal class GrosBouton : Control
{
    /// <summary>La petite ligne sous le texte ; l'appelant redessine après l'avoir changée.</summary>
    public string Sous { get; set; } = "";

    public GrosBouton()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        Size = new Size(Theme.S(150), Theme.S(150));
        BackColor = Theme.Carte;
        Cursor = Cursors.Hand;
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        Invalidate();
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        base.OnEnabledChanged(e);
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        int anneau = Theme.S(6);
        using (SolidBrush halo = new SolidBrush(Enabled ? Color.FromArgb(60, Theme.Accent) : Theme.CarteSurvol))
        {
            g.FillEllipse(halo, 0, 0, Width - 1, Height - 1);
        }
        using (SolidBrush disque = new SolidBrush(Enabled ? Theme.Accent : Theme.Bordure))
        {
            g.FillEllipse(disque, anneau, anneau, Width - 1 - 2 * anneau, Height - 1 - 2 * anneau);
        }

        using Font grande = Theme.Police(20f, FontStyle.Bold);
        using Font petite = Theme.Police(8.5f);
        using SolidBrush texte = new SolidBrush(Enabled ? Theme.Texte : Theme.TexteDoux);
        using StringFormat centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        float milieu = Height / 2f;
        g.DrawString(Text, grande, texte, new RectangleF(0, milieu - Theme.S(34), Width, Theme.S(44)), centre);
        g.DrawString(Sous, petite, texte, new RectangleF(0, milieu + Theme.S(8), Width, Theme.S(24)), centre);
    }
}
