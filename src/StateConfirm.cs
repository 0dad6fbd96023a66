/*
 * Modal yes/no dialog built from the "StateConfirm" GUI layout. Ok and Cancel share one handler
 * that records the choice in Confirmed and finishes the state, so callers read Confirmed
 * afterwards. It registers with MenuBarManager on reach and on leave.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateConfirm : State
{
	[OptionalField]
	public Image ImageBackground;

	public Button ButtonCancel;

	public Button ButtonOk;

	public Text Text;

	private bool yesPressed;

	public bool Confirmed
	{
		get
		{
			return this.yesPressed;
		}
		private set
		{
			this.yesPressed = value;
		}
	}

	public override void LeaveState()
	{
		State.AppManager<MenuBarManager>().OnLeave(this);
		base.LeaveState();
	}

	public override void ReachState()
	{
		base.ReachState();
		this.IsModal = true;
		base.SetupWidgets(GuiReader.ReadGui(this, "StateConfirm", null));
		State.AppManager<MenuBarManager>().OnReach(this);
		this.ButtonOk.MyAction = new Action<Button>(this.ConfirmButtonHandler);
		this.ButtonCancel.MyAction = new Action<Button>(this.ConfirmButtonHandler);
	}

	private void ConfirmButtonHandler(Button button)
	{
		// Only ButtonOk sets Confirmed to true; it stays false if the state ends any other way.
		this.Confirmed = (button == this.ButtonOk);
		this.Finish();
	}
}
