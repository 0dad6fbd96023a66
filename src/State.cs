using Magic.Gui.Unity.Controls;

/// <summary>
/// A screen or step of the game. It is shown by enabling it: the engine then sends OnEnable, whose
/// base runs the enter hooks. Closing disables it, runs the leave hooks and tells the parent. Each
/// frame an enabled state updates and draws.
/// </summary>
public partial class State : ControlNode
{
    private bool lateEnablePending;

    private bool restarting;

    /// <summary>A State starts disabled; it is shown by enabling it.</summary>
    public State()
    {
        enabled = false;
    }

    public bool IsModal { get; set; }

    public bool IsActive
    {
        get { return enabled; }
    }

    /// <summary>True while a modal child of this state is shown.</summary>
    public bool IsDisabledByModalState
    {
        get { return ChildList.Exists(child => child is State state && state.enabled && state.IsModal); }
    }

    /// <summary>The root widget of the GUI loaded for this state, if any.</summary>
    public Control RootControl { get; protected set; }

    /// <summary>Takes a layout read for this state (its fields already bound) as its GUI.</summary>
    protected void Load(Control root)
    {
        RootControl = root;
    }

    protected void SetupWidgets(Control root)
    {
        Load(root);
    }

    protected void Init(Control root)
    {
        Load(root);
    }

    public static T Get<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    public static T GetManager<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    public static T AppManager<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    public static T ar<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    public static T GetFromControlNode<T>() where T : ControlNode
    {
        return GetNode<T>();
    }

    /// <summary>Shows the state of type T as a modal child of this one and returns it.</summary>
    public T ShowChildState<T>() where T : State
    {
        T child = GetNode<T>();
        AddChild(child);
        return child;
    }

    /// <summary>Shows T as a modal child; a state that pushes its own type is shown again from the start.</summary>
    public void Push<T>() where T : State
    {
        if (GetNode<T>() == this)
        {
            a(this);
            return;
        }
        ShowChildState<T>();
    }

    public void WaitFor<T>() where T : State
    {
        ShowChildState<T>();
    }

    public void PushNoAgreement(State state)
    {
        AddChild(state);
    }

    /// <summary>Shows the state of type T as a child that does not block this one.</summary>
    public T PushNonBlocking<T>() where T : State
    {
        T child = GetNode<T>();
        AddChild(child, false);
        return child;
    }

    /// <summary>Closes this state and shows next under the same parent, which hears only of next.</summary>
    public void ReplaceMeWith(State next)
    {
        ControlNode owner = Parent;
        Close(false);
        if (owner != null)
        {
            owner.AddChild(next, IsModal);
        }
        else
        {
            next.enabled = true;
        }
    }

    /// <summary>Runs the leave and enter hooks again without closing the state.</summary>
    public void a(State state)
    {
        state.restarting = true;
        state.enabled = false;
        state.restarting = false;
        state.enabled = true;
    }

    /// <summary>Closes this state: it is disabled, and its parent hears of it.</summary>
    public void Finish()
    {
        Close(true);
    }

    public void Disable()
    {
        Finish();
    }

    public void Mute()
    {
        Finish();
    }

    public void b()
    {
        Finish();
    }

    public void Exit()
    {
        Finish();
    }

    /// <summary>Closes this state and removes its node; the next lookup creates a new one.</summary>
    public void Destroy()
    {
        Finish();
        UnityEngine.Object.Destroy(gameObject);
    }

    private void Close(bool tellParent)
    {
        if (!enabled)
        {
            return;
        }
        ControlNode owner = Parent;
        enabled = false;
        owner?.RemoveChild(this);
        Log.Debug(LogCat.STATE, "close " + name);
        if (tellParent)
        {
            owner?.ChildClosed(this);
        }
    }

    /// <summary>A child was closed: every name of the child-closed hook hears of it.</summary>
    public override void ChildClosed(ControlNode child)
    {
        OnChildClose(child);
        OnWaitForFinished(child);
        Event(child);
        A(child);
    }

    public virtual void OnEnable()
    {
        Log.Debug(LogCat.STATE, "show " + name);
        lateEnablePending = true;
        foreach (System.Action hook in new System.Action[] { a, ReachState, Init, Execute, RequestParameters })
        {
            if (!enabled)
            {
                return;
            }
            hook();
        }
    }

    public virtual void OnDisable()
    {
        LeaveState();
        Destruct();
        if (!restarting)
        {
            foreach (ControlNode child in ChildList.ToArray())
            {
                if (child is State state)
                {
                    state.Close(false);
                }
            }
        }
    }

    /// <summary>Runs before the first update after the state is enabled.</summary>
    protected virtual void OnLateEnable()
    {
    }

    public virtual void a()
    {
    }

    public virtual void ReachState()
    {
    }

    public virtual void Init()
    {
    }

    public virtual void Execute()
    {
    }

    public virtual void RequestParameters()
    {
    }

    public virtual void LeaveState()
    {
    }

    public virtual void Destruct()
    {
    }

    public virtual void OnChildClose(ControlNode child)
    {
    }

    public virtual void OnWaitForFinished(ControlNode node)
    {
    }

    public virtual void Event(ControlNode node)
    {
    }

    public virtual void A(ControlNode argCallingNode)
    {
    }

    private void Update()
    {
        if (lateEnablePending)
        {
            lateEnablePending = false;
            OnLateEnable();
        }
        if (enabled)
        {
            W();
        }
    }

    /// <summary>The per-frame update; its base runs UpdateOrdered.</summary>
    public virtual void W()
    {
        UpdateOrdered();
    }

    public virtual void UpdateOrdered()
    {
    }

    private void OnGUI()
    {
        Draw();
    }

    /// <summary>The frame's drawing; its base runs ag, which draws the loaded GUI.</summary>
    public virtual void Draw()
    {
        ag();
    }

    /// <summary>Draws the loaded GUI; it takes no input while a modal child is shown.</summary>
    public virtual void ag()
    {
        UnityEngine.GUI.enabled = !IsDisabledByModalState;
        RootControl?.Draw();
        UnityEngine.GUI.enabled = true;
    }
}
