public static partial class GameEnvironment
{
    /// <summary>Whether this build is sold in the Google market.</summary>
    public static bool GoogleMarket
    {
        get { return Switch("GAME_GOOGLE_MARKET", true); }
    }
}

public static partial class ApplicationUtils
{
    public static bool IsAvailableForSalesInGoogleMarket
    {
        get { return GameEnvironment.GoogleMarket; }
    }
}
