using Magic;


public class StateGameMenuInit : State
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public StateGameMenuInit()
    {
    }

    /// <summary>
    /// Called before Update.
    /// </summary>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        // Hands over to the main menu as soon as this state is enabled.
        WaitFor<StateGameMenuMain>();
    }
}
