using Magic.Game.Common.User;

/// <summary>How a game mode compares two results: whether the higher value is the better one.</summary>
public class CmpMethod
{
    public enum Result
    {
        yes,
        no,
    }

    private readonly Result higherWins;

    private CmpMethod(Result higherWins)
    {
        this.higherWins = higherWins;
    }

    /// <summary>In time attack the lower value wins; in the other modes the higher.</summary>
    public static CmpMethod FromGameMode(GameMode mode, string stat, object context)
    {
        return new CmpMethod(mode == GameMode.TIME_ATTACK ? Result.no : Result.yes);
    }

    public Result GetResult()
    {
        return higherWins;
    }
}
