/*
 * A detected or added game; Cle is the lower-case "Source|Dossier", used for deduplication and
 * saved exe choices.
 */
namespace BoostFacile;

public class Jeu
{
    public string? Exe { get; set; }
    public string Cle => (Source + "|" + Dossier).ToLowerInvariant();
    public string Nom { get; set; } = "";
    public string Source { get; set; } = "";
    public string Dossier { get; set; } = "";
}
