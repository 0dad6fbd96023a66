using Magic;

/// <summary>The menu of duels with friends.</summary>
public class StateGameMenuFriendDuel : State
{
    /// <summary>How many new challenges wait for the player, as the last login told.</summary>
    public int NewChallenges;
}

/// <summary>The menu bar, which leads from one menu to the next.</summary>
public class StateGameMenuBar : State
{
    /// <summary>Shows the next menu, the main menu, in place of the given state.</summary>
    public static void ShowNextMenu(State from)
    {
        from.ReplaceMeWith(Get<StateGameMenuMain>());
    }
}
