using System;

public class ScenesManager : BaseGenericSingleton<ScenesManager>
{
    public event Action LevelLoaded;

    /// <summary>
    /// Creates the game logic from the persisted data when there is none, then loads the lobby's
    /// bundles and raises LevelLoaded once they are loaded.
    /// </summary>
    public void LoadLobby(bool showLoadingScreen, bool reload)
    {
        if (GameContext.GameLogic == null)
            GameContext.GameLogic = new GameLogic();

        var resourcesManager = UnityEngine.Object.FindObjectOfType<ResourcesManager>();
        var loadLobby = new LoadAssetBundlesAction(GameContext.GameFlow.Lobbies[0].Scene, resourcesManager);
        loadLobby.NextActions = new ExecutingAction[] { new FunctionalityAction(OnLobbyLoaded) };
        loadLobby.Execute();
    }

    private void OnLobbyLoaded()
    {
        Logger.Log("Lobby loaded", "SCENES");
        if (LevelLoaded != null)
            LevelLoaded();
    }
}
