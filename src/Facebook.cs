// Stand-in for the Facebook sign-in service, which cannot be had here: the platform query of the
// Facebook plugin, and the Facebook ranking screen, which closes as soon as it is shown.
namespace Magic.ThirdParty.Facebook
{
    public static class FacebookManager
    {
        /// <summary>The platform the plugin was built for: the game's own.</summary>
        public static MagicPlatform GetTargetPlatform()
        {
            return Utility.GetPlatform();
        }
    }
}

/// <summary>The ranking of the player's Facebook friends (stand-in: no Facebook client, it closes when shown).</summary>
public class StateRaceFbRanking : State
{
    public Magic.Game.Common.User.GameMode CurrentGameMode;

    public int CurrentTrackId;

    public Magic.Game.Common.User.Weather CurrentWeather;

    public override void Init()
    {
        base.Init();
        Finish();
    }
}
