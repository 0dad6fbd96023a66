/*
 * Shows a network step's message. When the state is enabled, it reads the StateNetworkMessage
 * layout and wires its three buttons to the public click actions, which callers set. ShowText then
 * fills in the text, and ShowButtons picks which buttons are visible.
 */
using System;
using Magic.Gui.Unity.Controls;

/// <summary>A message of a network step: its text with OK, Retry and Cancel, each shown on demand.</summary>
public class StateNetworkMessage : State
{
    public Label Text;

    public Button ButtonOk;

    public Button ButtonRetry;

    public Button ButtonCancel;

    public Action OnButtonOkClick;

    public Action OnButtonRetryClick;

    public Action OnButtonCancelClick;

    public override void ReachState()
    {
        base.ReachState();
        SetupWidgets(GuiReader.ReadGui(this, "StateNetworkMessage", null));
        // If an action is left null, its button does nothing when clicked.
        ButtonOk.MyAction = button => OnButtonOkClick?.Invoke();
        ButtonRetry.MyAction = button => OnButtonRetryClick?.Invoke();
        ButtonCancel.MyAction = button => OnButtonCancelClick?.Invoke();
    }

    public void ShowText(string text)
    {
        Text.Text = text;
    }

    public void ShowButtons(bool ok, bool retry, bool cancel)
    {
        ButtonOk.Visible = ok;
        ButtonRetry.Visible = retry;
        ButtonCancel.Visible = cancel;
    }
}
