/*
 * Checks Outils helpers against the live machine: cleaning the temp folder by file age, one
 * restore point per day, ping output, and memory and processor readings kept within percentages.
 */
using Xunit;

namespace BoostFacile.Tests;

public class OutilsTests : Propre
{
    [Fact]
    public void Le_nettoyage_supprime_les_vieux_fichiers_et_dossiers_vides_et_garde_le_recent()
    {
        string tmp = Path.GetTempPath();
        string vieux = Fichier(Path.Combine(tmp, "vieux.tmp"), 2048);
        string vieuxDansDossier = Fichier(Path.Combine(tmp, "dossier", "sous", "vieux.log"), 10);
        string recent = Fichier(Path.Combine(tmp, "garde", "recent.tmp"), 10);
        Directory.CreateDirectory(Path.Combine(tmp, "vide", "dedans"));
        // Only these two files are aged two hours; recent.tmp keeps its current time and must
        // survive.
        foreach (string f in new[] { vieux, vieuxDansDossier })
            File.SetLastWriteTime(f, DateTime.Now.AddHours(-2));

        Assert.StartsWith("2 fichier(s) supprimé(s)", Outils.NettoyerTemporaires());
        Assert.False(File.Exists(vieux));
        Assert.True(File.Exists(recent));
        // Deleting the old log leaves dossier and sous empty, so both are removed, as is the
        // already empty vide tree.
        Assert.False(Directory.Exists(Path.Combine(tmp, "dossier")));
        Assert.False(Directory.Exists(Path.Combine(tmp, "vide")));
    }

    [Fact]
    public void Un_seul_point_de_restauration_par_jour()
    {
        Assert.Equal("Point de restauration créé.", Outils.PointDeRestauration());
        // A second call on the same day must refuse with a message instead of creating another
        // point.
        Assert.StartsWith("Windows a déjà un point de restauration", Outils.PointDeRestauration());
    }

    [Fact]
    public void Le_ping_vers_la_cible_reglee_donne_un_temps()
    {
        Assert.Matches(@"^Cloudflare : \d+ ms \(gigue \d+ ms, 0 perdu\(s\)\)   •   Google : \d+ ms", Outils.TestPing());
    }

    [Fact]
    public void Memoire_et_processeur_se_lisent_entre_0_et_100()
    {
        (double go, int pourcent) = Outils.Memoire();
        Assert.True(go > 0);
        Assert.InRange(pourcent, 0, 100);
        // The first result is discarded; only the reading taken after a 200 ms pause is checked.
        Outils.OccupationProcesseur();
        Thread.Sleep(200);
        Assert.InRange(Outils.OccupationProcesseur(), 0, 100);
        Assert.Matches(@"^Mémoire utilisée : \d+ % → \d+ %\.$", Outils.LibererMemoire());
    }
}
