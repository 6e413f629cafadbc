/*
 * Describes one optimisation, either through special delegates or through a Valeurs list of
 * registry values. EstActive uses EstActiveSpecial when it is set. Otherwise it is true only if
 * Valeurs returns at least one value and every value satisfies Registre.Egal.
 */
namespace BoostFacile;

public class Optimisation
{
    public required string Id { get; init; }
    public Categorie Categorie { get; init; }
    public required string Titre { get; init; }
    public required string Description { get; init; }
    public bool Redemarrage { get; init; }
    /// <summary>Option reservee aux utilisateurs avances.</summary>
    public bool Avancee { get; init; }
    public Func<List<ValeurReg>>? Valeurs { get; init; }
    public Action? Apres { get; init; }
    public Func<Moteur, bool>? EstActiveSpecial { get; init; }
    public Action<Moteur>? AppliquerSpecial { get; init; }
    public Action<Moteur>? RestaurerSpecial { get; init; }

    public bool EstActive(Moteur m)
    {
        if (EstActiveSpecial != null) return EstActiveSpecial(m);
        var v = Valeurs();
        return v.Count > 0 && v.All(Registre.Egal);
    }
}
