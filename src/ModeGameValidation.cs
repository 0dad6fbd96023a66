/// <summary>
/// The game-validation mode, in which the game checks a recorded race instead of being played. No
/// validation runs in this build, so it is never done.
/// </summary>
public class ModeGameValidation : ControlNode
{
    public bool IsDone()
    {
        return false;
    }
}
