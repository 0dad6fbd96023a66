using System;
using UnityEngine;

/// <summary>A state that shows its text with an OK button, which closes it.</summary>
public class Popup : State
{
    public string Text;

    protected virtual string DefaultText
    {
        get { return "An error occurred."; }
    }

    /// <summary>Shows the popup below owner with the text of message (a text, an exception or null).</summary>
    public void Show(ControlNode owner, object message)
    {
        Text = message is Exception exception ? exception.Message : message?.ToString();
        if (string.IsNullOrEmpty(Text))
        {
            Text = DefaultText;
        }
        owner.AddChild(this);
    }

    public override void ag()
    {
        base.ag();
        GUI.Label(new Rect(0f, Screen.height / 3f, Screen.width, 60f), Text);
        if (GUI.Button(new Rect(Screen.width / 2f - 50f, Screen.height / 2f, 100f, 30f), "OK"))
        {
            b();
        }
    }
}

public class ErrorPopup : Popup
{
}

public class MessagePopup : Popup
{
}

public class ExceptionMessagePopup : Popup
{
}

public class ConnectionToDevelopmentServerErrorPopup : Popup
{
    protected override string DefaultText
    {
        get { return "No connection to the development server."; }
    }
}

/// <summary>The debug console, when it is shown in place of exception popups.</summary>
public class ConsoleActive : State
{
}

public partial class State
{
    /// <summary>Set once an exception was shown to the player.</summary>
    public static bool VisibleException { get; set; }

    /// <summary>The state that shows an exception nothing else handles.</summary>
    public static State DefaultExceptionState
    {
        get { return Get<ExceptionMessagePopup>(); }
    }

    /// <summary>A config section, or, for a node type, the node.</summary>
    public static T AppDataFor<T>(params string[] path) where T : class
    {
        if (typeof(ControlNode).IsAssignableFrom(typeof(T)))
        {
            return (T)(object)GetNode(typeof(T));
        }
        return AppConfig.Get<T>();
    }

    /// <summary>Shows the popup as a child of this state.</summary>
    public void A(Popup popup, object message)
    {
        popup.Show(this, message);
    }

    public void A(Popup popup, e.H message, Exception exception)
    {
        Log.Error(LogCat.STATE, message.Text, exception);
        popup.Show(this, message);
    }

    /// <summary>Shows the popup of type T below the root.</summary>
    public static void A<T>(e.H message, Exception exception) where T : Popup
    {
        Log.Error(LogCat.STATE, message.Text, exception);
        Get<T>().Show(Root, message);
    }

    public static void A<T>(Exception exception) where T : Popup
    {
        Get<T>().Show(Root, exception);
    }

    public static void A<T>(string message) where T : Popup
    {
        Get<T>().Show(Root, message);
    }
}

/// <summary>The start's background.</summary>
public class StateInitBackground : State
{
    /// <summary>The splash picture: art is not shipped, so a blank placeholder named after its file.</summary>
    public static Texture2D g(string file)
    {
        return (Texture2D)AssetBundleManager.Load(null, file, false);
    }
}
