namespace BoostFacile;

/// <summary>
/// La configuration de démarrage de Windows Forms, que les SDK récents génèrent d'eux-mêmes ;
/// .NET Framework ne la génère pas.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
