using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Slots.GameFlow
{
    /// <summary>
    /// The lobbies, minigames and games, read from the game flow shipped in streaming assets
    /// (gameflow.json). AssetBundles is the list that every scene inherits.
    /// </summary>
    public class GameFlow
    {
        public string AssetBundles { get; set; }

        public List<Lobby> Lobbies { get; set; } = new List<Lobby>();

        public List<Minigame> Minigames { get; set; } = new List<Minigame>();

        public List<Game> Games { get; set; } = new List<Game>();

        public bool IsGamesInitialized { get; private set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            var parentList = new AssetBundleList(AssetBundles, false, null);
            foreach (var lobby in Lobbies)
                lobby.Scene.SetParentList(parentList);
            foreach (var minigame in Minigames)
                minigame.Scene.SetParentList(parentList);
            foreach (var game in Games)
            {
                if (game.Scene != null)
                    game.Scene.SetParentList(parentList);
            }
            IsGamesInitialized = true;
        }
    }

    public class Lobby
    {
        public Scene Scene { get; set; }
    }

    public class Minigame
    {
        public Scene Scene { get; set; }
    }

    public class Game
    {
        public Scene Scene { get; set; }

        public Splash Splash { get; set; }

        /// <summary>
        /// The player's level that unlocks the game.
        /// </summary>
        public int Level { get; set; }
    }

    public class Splash
    {
        public string AssetBundle { get; set; }
    }

    public class Scene
    {
        private AssetBundleList assetBundleList;

        /// <summary>
        /// The bundle that holds the scene itself.
        /// </summary>
        public string AssetBundleContainer { get; set; }

        /// <summary>
        /// The scene's own bundles, separated by semicolons.
        /// </summary>
        public string AssetBundles { get; set; }

        public bool SkipParentList { get; set; }

        public string[] GetAllAssetBundles()
        {
            return assetBundleList.GetAll();
        }

        internal void SetParentList(AssetBundleList parentList)
        {
            assetBundleList = new AssetBundleList(AssetBundles, SkipParentList, parentList);
        }
    }
}
