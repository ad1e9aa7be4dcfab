/// <summary>
/// Names of the screens and popups that design events refer to. Created on first use; it needs no
/// object in the scene.
/// </summary>
public class DesignEventsSender
{
    private static DesignEventsSender _instance;

    public static DesignEventsSender instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DesignEventsSender();
            }
            return _instance;
        }
    }

    public readonly string MAIN_MENU_SCREEN = "MainMenu";
    public readonly string IN_GAME_ONLINE_MAP_SCREEN = "InGameOnlineMap";
    public readonly string IN_GAME_LOCAL_MAP_SCREEN = "InGameLocalMap";
    public readonly string SOUND_POPUP = "SoundPopUp";
    public readonly string OPTIONS_POPUP = "OptionsPopUp";

    private DesignEventsSender() { }
}
