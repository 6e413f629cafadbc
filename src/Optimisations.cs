namespace BoostFacile;

/// <summary>Catégorie d'optimisations dans l'interface.</summary>
public enum Categorie { Windows, Alimentation, Graphique, Reseau, ArrierePlan }

/// <summary>Contrôle d'interface capable de se redimensionner.</summary>
internal interface IAjustable
{
    /// <summary>
    /// largeur is the width available to the control.
    /// </summary>
    void Ajuster(int largeur);
}
