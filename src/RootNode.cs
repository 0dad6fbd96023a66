using System.Linq;

/// <summary>
/// The root of the node tree, the class the host starts (in Unity the first scene holds it). It
/// shows the states of the start in turn: when one closes, the next one is shown.
/// </summary>
public class RootNode : ControlNode
{
    private static readonly string[] StartSequence = { "StatePreInitCopyProtection", "StateInitApplication", "StateCheckCountry", "StateCheckAdOverride", "StateGameMenuInit" };

    /// <summary>
    /// States of the start that stay open to keep watching (the ad override checks again when the
    /// profile changes): the next state is shown beside them.
    /// </summary>
    private static readonly string[] Background = { "StateCheckAdOverride" };

    /// <summary>The state shown first. Later states of the start follow it.</summary>
    public string FirstState = StartSequence[0];

    /// <summary>The screen width in the GUI's units (the GUI is not scaled here).</summary>
    public static float ScreenWidthScaled
    {
        get { return UnityEngine.Screen.width; }
    }

    /// <summary>Whether an unhandled exception has shown the fatal error screen.</summary>
    private bool fatalErrorShown;

    public override void Awake()
    {
        base.Awake();
        Root = this;
        UnityEngine.Application.logMessageReceived += OnLogMessage;
    }

    private void OnDestroy()
    {
        UnityEngine.Application.logMessageReceived -= OnLogMessage;
    }

    /// <summary>The first unhandled exception the engine reports shows the fatal error screen.</summary>
    private void OnLogMessage(string message, string stackTrace, UnityEngine.LogType type)
    {
        if (type != UnityEngine.LogType.Exception || fatalErrorShown)
        {
            return;
        }
        fatalErrorShown = true;
        StateFatalError fatalError = GetNode<StateFatalError>();
        fatalError.Message = message;
        fatalError.ExtraMessage = stackTrace;
        AddChild(fatalError);
    }

    private void Start()
    {
        Show(FirstState);
    }

    private void Show(string stateName)
    {
        System.Type type = System.AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(stateName)).FirstOrDefault(found => found != null);
        if (type == null || !typeof(State).IsAssignableFrom(type))
        {
            Log.Error(LogCat.STATE, "No state named " + stateName);
            return;
        }
        ControlNode node = GetNode(type);
        bool background = Background.Contains(stateName);
        AddChild(node, !background);
        if (background && node.enabled)
        {
            ShowAfter(stateName);
        }
    }

    public override void ChildClosed(ControlNode child)
    {
        ShowAfter(child.GetType().Name);
    }

    private void ShowAfter(string stateName)
    {
        int index = System.Array.IndexOf(StartSequence, stateName);
        if (index >= 0 && index + 1 < StartSequence.Length)
        {
            Show(StartSequence[index + 1]);
        }
    }
}
