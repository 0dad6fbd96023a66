public static partial class GameEnvironment
{
    /// <summary>Whether this build is sold in the Google market.</summary>
    public static bool GoogleMarket
    {
        get { return Get("GAME_GOOGLE_MARKET", "1") == "1"; }
    }
}

public static partial class ApplicationUtils
{
    public static bool IsAvailableForSalesInGoogleMarket
    {
        get { return GameEnvironment.GoogleMarket; }
    }
}
