public static partial class GameEnvironment
{
    /// <summary>The debug Skip button of the country check (GAME_SKIP_BUTTON=1).</summary>
    public static bool SkipButton
    {
        get { return Switch("GAME_SKIP_BUTTON", false); }
    }
}
