using System;

public class ScenesManager : BaseGenericSingleton<ScenesManager>
{
    public event Action LevelLoaded;

    /// <summary>
    /// Creates the game logic from the persisted data when there is none, then raises LevelLoaded.
    /// </summary>
    public void LoadLobby(bool showLoadingScreen, bool reload)
    {
        if (GameContext.GameLogic == null)
            GameContext.GameLogic = new GameLogic();

        Logger.Log("Lobby loaded", "SCENES");
        if (LevelLoaded != null)
            LevelLoaded();
    }
}
