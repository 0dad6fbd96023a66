using System;
using System.Collections.Generic;

/// <summary>
/// Runs queued states and callbacks in order: a callback is called, a state is shown and waited
/// for. A pass runs until the queue is empty; a callback that already ran in the pass is left out
/// when it comes up again, so a callback that queues itself does not run forever.
/// </summary>
public class StateQueueManager : State
{
    private readonly List<object> queue = new List<object>();

    private readonly HashSet<Action<StateQueueManager>> ran = new HashSet<Action<StateQueueManager>>();

    private State waitingFor;

    /// <summary>Queues the callback and runs the queue.</summary>
    public void AskQueue(Action<StateQueueManager> callback)
    {
        Enqueue(callback);
        Run();
    }

    public void Enqueue(State state)
    {
        queue.Add(state);
    }

    public void Enqueue(Action<StateQueueManager> callback)
    {
        queue.Add(callback);
    }

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);
        if (child == waitingFor)
        {
            waitingFor = null;
            Run();
        }
    }

    private void Run()
    {
        while (waitingFor == null && queue.Count > 0)
        {
            object next = queue[0];
            queue.RemoveAt(0);
            Action<StateQueueManager> callback = next as Action<StateQueueManager>;
            if (callback == null)
            {
                // A state that closes at once has run the rest of the queue already.
                waitingFor = (State)next;
                PushNoAgreement(waitingFor);
            }
            else if (ran.Add(callback))
            {
                callback(this);
            }
        }
        if (waitingFor == null)
        {
            ran.Clear();
        }
    }
}

/// <summary>Puts the current profile's inventory back to the default profile's, then closes.</summary>
public class StateResetDefaultInventory : State
{
    public override void Init()
    {
        base.Init();
        ProfileManager profiles = Get<ProfileManager>();
        profiles.CurrentProfile.Inventory = profiles.DefaultProfile.Inventory;
        profiles.SaveLocal();
        Finish();
    }
}
