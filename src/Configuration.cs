/// <summary>
/// The settings shipped in streaming assets (settings.json), read by the start.
/// </summary>
public class Configuration
{
    public static Configuration Instance { get; set; }

    public GameType gameType;

    /// <summary>
    /// Bundles read from streaming assets instead of the bundle server.
    /// </summary>
    public string[] localAssetBundles = new string[0];

    /// <summary>
    /// Every bundle is read from streaming assets.
    /// </summary>
    public bool debug;

    /// <summary>
    /// The bundle server's address, which the configured bundles' paths follow.
    /// </summary>
    public string assetBundlesUrl;
}

public enum GameType
{
    Slots,
    Hybrid
}
