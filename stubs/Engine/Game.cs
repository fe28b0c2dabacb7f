// Stand-in for the game's own classes that the plug-in names (its Assembly-CSharp): the game
// manager, absent in the menus, and a skin whose name is built from the string tables.
using UnityEngine.Localization.Settings;

public class GameManager
{
    /// <summary>The running game; null while the menus are shown.</summary>
    public static GameManager? Instance { get; set; }
}

public class SkinData
{
    private readonly long _skinId, _characterId;

    public SkinData(long skinId, long characterId) { _skinId = skinId; _characterId = characterId; }

    /// <summary>"&lt;skin name&gt; &lt;character name&gt;" in the selected language.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetName()
    {
        var db = LocalizationSettings.StringDatabase;
        var locale = LocalizationSettings.SelectedLocale!;
        return db.GetLocalizedString("Skins", _skinId.ToString(), locale) + " " + db.GetLocalizedString("Characters", _characterId.ToString(), locale);
    }
}
