using System.Text.Json;

namespace BoostFacile;

/// <summary>Tout ce que Boost Facile garde d'une fois sur l'autre, dans un fichier JSON.</summary>
public class Donnees
{
    private static string Fichier => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BoostFacile", "donnees.json");

    /// <summary>Valeurs d'origine du Registre, par optimisation.</summary>
    public Dictionary<string, List<ValeurSauvee>> Registre { get; set; } = new();
    /// <summary>État gardé des optimisations spéciales, par optimisation.</summary>
    public Dictionary<string, string> Textes { get; set; } = new();
    /// <summary>Titre de chaque changement, pour la page Restaurer.</summary>
    public Dictionary<string, string> Titres { get; set; } = new();
    public List<JeuAjoute> JeuxAjoutes { get; set; } = new();
    /// <summary>Exe choisi à la main, par clé de jeu.</summary>
    public Dictionary<string, string> ExeChoisis { get; set; } = new();
    public bool ModeJeu { get; set; }
    public bool PointRestaurationPropose { get; set; }

    /// <summary>Lit le fichier ; absent ou illisible, on repart de données vides.</summary>
    public static Donnees Charger()
    {
        try { return JsonSerializer.Deserialize<Donnees>(File.ReadAllText(Fichier)) ?? new Donnees(); }
        catch { return new Donnees(); }
    }

    public void Enregistrer()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Fichier)!);
        File.WriteAllText(Fichier, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}

/// <summary>Un jeu ajouté à la main par son exe.</summary>
public class JeuAjoute
{
    public string Nom { get; set; } = "";
    public string Exe { get; set; } = "";
}
