using System.Drawing.Drawing2D;

namespace BoostFacile;

/// <summary>
/// Un interrupteur dessiné. Il ne bascule pas de lui-même : un clic lève Bascule, et celui qui
/// l'écoute lit Actif (l'état d'avant le clic) puis le règle sur le résultat réel.
/// </summary>
internal class Interrupteur : Control
{
    private bool actif;

    public event EventHandler? Bascule;

    public Interrupteur()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        Size = new Size(Theme.S(46), Theme.S(24));
        BackColor = Theme.Carte;
        Cursor = Cursors.Hand;
    }

    public bool Actif
    {
        get => actif;
        set { actif = value; Invalidate(); }
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        if (Enabled)
        {
            Bascule?.Invoke(this, EventArgs.Empty);
        }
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
        int h = Height - 1;
        using (GraphicsPath piste = new GraphicsPath())
        {
            piste.AddArc(0, 0, h, h, 90, 180);
            piste.AddArc(Width - 1 - h, 0, h, h, 270, 180);
            piste.CloseFigure();
            Color fond = !Enabled ? Theme.CarteSurvol : actif ? Theme.Accent : Theme.Bordure;
            using SolidBrush pinceau = new SolidBrush(fond);
            g.FillPath(pinceau, piste);
        }
        int marge = Theme.S(3);
        int d = h - 2 * marge;
        int x = actif ? Width - 1 - marge - d : marge;
        using SolidBrush bouton = new SolidBrush(Enabled ? Theme.Texte : Theme.TexteDoux);
        g.FillEllipse(bouton, x, marge, d, d);
    }
}
