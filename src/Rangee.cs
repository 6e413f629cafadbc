namespace BoostFacile;

/// <summary>Une rangée de boutons, qui passe à la ligne quand la page est étroite.</summary>
internal class Rangee : Panel, IAjustable
{
    public Rangee(params Control[] boutons)
    {
        Margin = new Padding(0, 0, 0, Theme.S(10));
        Controls.AddRange(boutons);
    }

    public void Ajuster(int largeur)
    {
        int ecart = Theme.S(8);
        int x = 0, y = 0, hauteurLigne = 0;
        foreach (Control c in Controls)
        {
            if (x > 0 && x + c.Width > largeur)
            {
                x = 0;
                y += hauteurLigne + ecart;
                hauteurLigne = 0;
            }
            c.Location = new Point(x, y);
            x += c.Width + ecart;
            hauteurLigne = Math.Max(hauteurLigne, c.Height);
        }
        Size = new Size(largeur, y + hauteurLigne);
    }
}
