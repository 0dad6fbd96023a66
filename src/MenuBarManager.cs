using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The menu bar over the screens. While a state has asked for it, the bar shows a cancel button
/// (ButtonMenuCancel), which closes the last state that asked.
/// </summary>
public class MenuBarManager : ControlNode
{
    private readonly List<State> asking = new List<State>();

    public void ShowCancelButton(State state)
    {
        asking.Remove(state);
        asking.Add(state);
    }

    public void HideCancelButton(State state)
    {
        asking.Remove(state);
    }

    public void OnReach(State state)
    {
        ShowCancelButton(state);
    }

    public void OnLeave(State state)
    {
        HideCancelButton(state);
    }

    public void Init(State state)
    {
        ShowCancelButton(state);
    }

    public void Hide(State state)
    {
        HideCancelButton(state);
    }

    private void OnGUI()
    {
        State last = asking.LastOrDefault();
        if (last != null && GUI.Button(new Rect(0f, 0f, 120f, 40f), "ButtonMenuCancel"))
        {
            last.Finish();
        }
    }
}
