using System;
using Magic.Gui.Unity.Controls;

/// <summary>A modal dialog that shows its Text with OK, which closes it.</summary>
public abstract class StateTextDialog : State
{
    public Label Text;

    public Button ButtonOk;

    public override void ReachState()
    {
        base.ReachState();
        IsModal = true;
        SetupWidgets(GuiReader.ReadGui(this, "StateMessage", null));
        ButtonOk.MyAction = button => Finish();
    }
}

/// <summary>A message to the player.</summary>
public class StateMessage : StateTextDialog
{
}

/// <summary>An error shown to the player.</summary>
public class StateError : StateTextDialog
{
}
