namespace BoostFacile;

/// <summary>Une page : ses contrôles empilés de haut en bas, avec défilement.</summary>
internal class Liste : FlowLayoutPanel
{
    public Liste()
    {
        Dock = DockStyle.Fill;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        AutoScroll = true;
        BackColor = Theme.Fond;
        Padding = new Padding(Theme.S(32), Theme.S(26), Theme.S(32), Theme.S(26));
    }

    /// <summary>Avant chaque placement, chaque enfant reçoit la largeur utile de la page.</summary>
    protected override void OnLayout(LayoutEventArgs e)
    {
        // The scroll bar's width is kept free even while it is hidden, so that its appearance
        // never pushes the content under it.
        int largeur = Width - Padding.Horizontal - SystemInformation.VerticalScrollBarWidth;
        foreach (Control c in Controls)
        {
            int l = Math.Max(0, largeur - c.Margin.Horizontal);
            if (c is IAjustable a) a.Ajuster(l);
            else c.Width = l;
        }
        base.OnLayout(e);
    }
}
