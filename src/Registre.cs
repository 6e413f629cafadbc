using Microsoft.Win32;

namespace BoostFacile;

/// <summary>Une valeur du Registre associée à une optimisation.</summary>
/// <param name="Ruche">HKLM ou HKCU.</param>
/// <param name="Cle">Chemin de la clé, sans la ruche.</param>
/// <param name="Nom">Nom de la valeur (chaîne vide pour la valeur par défaut).</param>
/// <param name="Type">Type de la valeur à l'application.</param>
/// <param name="Valeur">Valeur à appliquer.</param>
public record ValeurReg(string Ruche, string Cle, string Nom, RegistryValueKind Type, object? Valeur);

/// <summary>État d'une valeur avant application, pour pouvoir la restaurer.</summary>
public class ValeurSauvee
{
    public bool Existe { get; set; }
    public string Ruche { get; set; } = "";
    public string Cle { get; set; } = "";
    public string Nom { get; set; } = "";
    public string Type { get; set; } = "";
    public string Texte { get; set; } = "";
}

/// <summary>Accès au Registre Windows.</summary>
internal static class Registre
{
    /// <summary>
    /// Any hive name other than "HKLM" opens HKCU. The 64-bit view is forced so a 32-bit process
    /// does not read redirected keys.
    /// </summary>
    private static RegistryKey Base(string ruche) =>
        RegistryKey.OpenBaseKey(ruche == "HKLM" ? RegistryHive.LocalMachine : RegistryHive.CurrentUser,
                                RegistryView.Registry64);

    /// <summary>Lit une valeur, ou null si absente.</summary>
    public static object? Lire(string ruche, string cle, string nom)
    {
        try
        {
            using var b = Base(ruche);
            using var k = b.OpenSubKey(cle);
            // DoNotExpandEnvironmentNames keeps %VAR% text as stored, so a saved value is written
            // back unchanged.
            return k?.GetValue(nom, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        }
        catch { return null; }
    }

    /// <summary>Noms des sous-clés d'une clé, ou tableau vide.</summary>
    public static string[] SousCles(string ruche, string cle)
    {
        try
        {
            using var b = Base(ruche);
            using var k = b.OpenSubKey(cle);
            return k?.GetSubKeyNames() ?? Array.Empty<string>();
        }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>Écrit une valeur dans le Registre (null supprime la valeur).</summary>
    public static void Ecrire(ValeurReg v)
    {
        using var b = Base(v.Ruche);
        if (v.Valeur is null)
        {
            using var k = b.OpenSubKey(v.Cle, true);
            k?.DeleteValue(v.Nom, false);
            return;
        }
        using var cle = b.CreateSubKey(v.Cle, true);
        // CreateSubKey creates any missing keys along the path; writing to HKLM needs elevation
        // and throws otherwise, because no exception is caught here.
        cle!.SetValue(v.Nom, v.Valeur, v.Type);
    }

    /// <summary>Indique si la valeur a déjà l'état demandé.</summary>
    public static bool Egal(ValeurReg v)
    {
        var actuel = Lire(v.Ruche, v.Cle, v.Nom);
        if (v.Valeur is null) return actuel is null;
        // Values are compared as text, ignoring case, so DWord 1 equals the string "1". Arrays
        // compare item by item.
        if (actuel is byte[] octets && v.Valeur is byte[] voulus) return octets.SequenceEqual(voulus);
        if (actuel is string[] liste && v.Valeur is string[] voulue) return liste.SequenceEqual(voulue, StringComparer.OrdinalIgnoreCase);
        return actuel is not null && string.Equals(actuel.ToString(), v.Valeur.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Sauvegarde l'état actuel d'une valeur (pour la restaurer plus tard).</summary>
    public static ValeurSauvee Sauver(ValeurReg v)
    {
        var s = new ValeurSauvee { Ruche = v.Ruche, Cle = v.Cle, Nom = v.Nom };
        try
        {
            using var b = Base(v.Ruche);
            using var k = b.OpenSubKey(v.Cle);
            var actuel = k?.GetValue(v.Nom, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            // An absent key or value leaves Existe false, and restoring then deletes the value.
            if (k is null || actuel is null) return s;
            s.Type = k.GetValueKind(v.Nom).ToString();
            s.Existe = true;
            s.Texte = actuel switch
            {
                byte[] bytes => Convert.ToBase64String(bytes),
                string[] liste => string.Join('\0', liste),
                _ => actuel.ToString() ?? ""
            };
        }
        catch { }
        return s;
    }

    /// <summary>Restaure une valeur sauvegardée auparavant.</summary>
    public static void Restaurer(ValeurSauvee s)
    {
        // A value that did not exist before is deleted; the kind passed is ignored when deleting.
        if (!s.Existe) { Ecrire(new ValeurReg(s.Ruche, s.Cle, s.Nom, RegistryValueKind.DWord, null)); return; }
        // Type holds the enum name written by Sauver; an empty or unknown name makes Parse throw.
        var type = Enum.Parse<RegistryValueKind>(s.Type);
        object valeur = type switch
        {
            RegistryValueKind.DWord => int.Parse(s.Texte),
            RegistryValueKind.QWord => long.Parse(s.Texte),
            RegistryValueKind.Binary => Convert.FromBase64String(s.Texte),
            RegistryValueKind.MultiString => s.Texte.Split('\0'),
            _ => s.Texte
        };
        Ecrire(new ValeurReg(s.Ruche, s.Cle, s.Nom, type, valeur));
    }
}
