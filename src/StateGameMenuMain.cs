namespace Magic
{
    /// <summary>
    /// The main menu, which the menu init hands over to.
    /// </summary>
    public class StateGameMenuMain : State
    {
    }
}
