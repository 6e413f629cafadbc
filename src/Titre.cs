namespace BoostFacile;

/// <summary>Un titre en gras : titre de page (grand, peu d'espace au-dessus) ou de section.</summary>
internal class Titre : Paragraphe
{
    public Titre(string texte, float taille = 12.5f, int espace = 22) : base(texte, Theme.Texte)
    {
        Font = Theme.Police(taille, FontStyle.Bold);
        Margin = new Padding(0, Theme.S(espace), 0, Theme.S(8));
    }
}
