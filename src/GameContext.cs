/*
 * Global holders for the player's state and the game flow, plus the player's state itself, which
 * reads its starting values from PersistenceManager when constructed.
 */
using Slots.GameFlow;

public static class GameContext
{
    public static GameLogic GameLogic { get; set; }

    public static GameFlow GameFlow { get; set; }
}

public enum MinigamesMode
{
    Coins,
    AdAndCoins
}

/// <summary>
/// The player's state, created from the persisted data when the lobby loads.
/// </summary>
public class GameLogic
{
    private MinigamesMode minigamesMode;

    public GameLogic()
    {
        // Missing or unparsable stored values fall back to Coins, level 1 and progress 0.
        minigamesMode = (MinigamesMode)PersistenceManager.GetInt("MinigamesMode", (int)MinigamesMode.Coins);
        Diamonds = new Diamonds
        {
            CurrentLevel = PersistenceManager.GetInt("CurrentLevel", 1),
            LevelProgress = PersistenceManager.GetFloat("LevelProgress", 0f)
        };
    }

    public MinigamesMode MinigamesMode
    {
        get { return minigamesMode; }
        set
        {
            minigamesMode = value;
            // Only updates PersistenceManager's memory; the value reaches disk on the next Save.
            PersistenceManager.SetInt("MinigamesMode", (int)value);
        }
    }

    public Diamonds Diamonds { get; private set; }
}

public class Diamonds
{
    public int CurrentLevel { get; set; }

    public float LevelProgress { get; set; }
}
