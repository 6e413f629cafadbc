namespace BoostFacile;

/// <summary>Un bouton plat du thème, à la taille de son texte ; « primaire » le met en couleur.</summary>
internal class Bouton : Button
{
    public Bouton(string texte, bool primaire = false)
    {
        Text = texte;
        Font = Theme.Police(9.5f);
        FlatStyle = FlatStyle.Flat;
        UseVisualStyleBackColor = false;
        Cursor = Cursors.Hand;
        ForeColor = Theme.Texte;
        BackColor = primaire ? Theme.Accent : Theme.CarteSurvol;
        FlatAppearance.BorderColor = primaire ? Theme.Accent : Theme.Bordure;
        FlatAppearance.MouseOverBackColor = primaire ? ControlPaint.Light(Theme.Accent) : Theme.Bordure;
        Size texteTaille = TextRenderer.MeasureText(texte, Font);
        Size = new Size(texteTaille.Width + Theme.S(28), texteTaille.Height + Theme.S(14));
    }
}
