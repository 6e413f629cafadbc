namespace BoostFacile;

/// <summary>
/// Une ligne en carte : le titre, ses badges, la description dessous et, à droite, un contrôle
/// (interrupteur, bouton ou groupe de commandes) centré verticalement.
/// </summary>
internal class Ligne : Panel, IAjustable
{
    private readonly Paragraphe titre;
    private readonly Paragraphe description;
    private readonly Control? droite;
    private readonly List<Label> badges = new();

    public Ligne(string titre, string description, Control? droite = null, params (string, Color)[] badges)
    {
        BackColor = Theme.Carte;
        Margin = new Padding(0, 0, 0, Theme.S(8));
        this.titre = new Paragraphe(titre, Theme.Texte) { Font = Theme.Police(10.5f, FontStyle.Bold) };
        this.description = new Paragraphe(description);
        Controls.Add(this.titre);
        Controls.Add(this.description);
        foreach ((string texte, Color couleur) in badges)
        {
            Label badge = new Label
            {
                Text = texte,
                Font = Theme.Police(7.5f, FontStyle.Bold),
                ForeColor = couleur,
                BackColor = Theme.CarteSurvol,
                AutoSize = true,
                Padding = new Padding(Theme.S(4), Theme.S(2), Theme.S(4), Theme.S(2)),
            };
            this.badges.Add(badge);
            Controls.Add(badge);
        }
        this.droite = droite;
        if (droite != null)
        {
            Controls.Add(droite);
        }
    }

    public void Ajuster(int largeur)
    {
        int marge = Theme.S(16);
        Size tailleDroite = droite == null ? Size.Empty
            : droite.AutoSize ? droite.GetPreferredSize(Size.Empty) : droite.Size;
        int texte = Math.Max(Theme.S(80), largeur - 2 * marge - (droite == null ? 0 : tailleDroite.Width + marge));

        // The badges follow the title on its first line; a title too long for what is left wraps.
        int largeurBadges = badges.Sum(b => b.Width + Theme.S(6));
        int largeurTitre = Math.Min(TextRenderer.MeasureText(titre.Text, titre.Font).Width,
            Math.Max(Theme.S(40), texte - largeurBadges));
        titre.Location = new Point(marge, marge);
        titre.Ajuster(largeurTitre);
        int x = titre.Right + Theme.S(6);
        foreach (Label b in badges)
        {
            b.Location = new Point(x, titre.Top + (titre.Font.Height - b.Height) / 2);
            x += b.Width + Theme.S(6);
        }
        description.Location = new Point(marge, titre.Bottom + Theme.S(4));
        description.Ajuster(texte);

        int hauteur = Math.Max(description.Bottom + marge, tailleDroite.Height + 2 * marge);
        Size = new Size(largeur, hauteur);
        if (droite != null)
        {
            droite.SetBounds(largeur - marge - tailleDroite.Width, (hauteur - tailleDroite.Height) / 2,
                tailleDroite.Width, tailleDroite.Height);
        }
    }
}
