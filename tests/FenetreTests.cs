using Xunit;

namespace BoostFacile.Tests;

public class FenetreTests : Propre
{
    [Fact]
    public void Demarrage_montre_la_barre_l_accueil_et_l_icone()
    {
        FenetrePrincipale f = Fenetre();
        Panel barre = Champ<Panel>(f, "barreGauche");
        string textes = Textes(barre);
        foreach (string attendu in new[] { "Accueil", "Optimisations", "Mes jeux", "Restaurer", "Version " })
            Assert.Contains(attendu, textes);
        Assert.NotNull(Tous<PictureBox>(barre).Single().Image);
        Assert.True(Champ<NotifyIcon>(f, "zone").Visible);
        Assert.Contains("Prêt à jouer ?", Textes(Page(f)));
    }
}
