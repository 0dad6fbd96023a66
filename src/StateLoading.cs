using Magic.Gui.Unity.Controls;

/// <summary>
/// A loading screen. When it is enabled, it reads the layout named after its type, then runs
/// Initialize.
/// </summary>
public class StateLoading : State
{
    public override void ReachState()
    {
        base.ReachState();
        Load(GuiReader.Read(this, GetType().Name, null));
        Initialize();
    }

    /// <summary>Is called when the state is enabled, after its layout was read.</summary>
    protected virtual void Initialize()
    {
    }
}
