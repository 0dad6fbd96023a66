using System;
using System.Collections;
using UnityEngine;

public enum LoadingPhase
{
    NONE,
    LOADING,
    FINISHED,
}

/// <summary>
/// The application node. Once added below the root it runs the loading phase: the update manager
/// fetches the app config. Taken off the root, it stops and starts over when added again.
/// </summary>
public class MagicApplication : ControlNode
{
    public GUISkin GuiSkin { get; private set; }

    public LoadingPhase Phase { get; internal set; }

    public static MagicApplication ag()
    {
        return GetNode<MagicApplication>();
    }

    /// <summary>Quits the application.</summary>
    public static void aH()
    {
        Application.Quit();
    }

    /// <summary>True while added below the root.</summary>
    public bool au()
    {
        return Parent != null && IsAttached();
    }

    // The skin is loaded with the first frame.
    private void Start()
    {
        GuiSkin = GUI.skin;
    }

    private void Update()
    {
        if (!au())
        {
            if (Phase == LoadingPhase.LOADING)
            {
                State.ar<UpdateManager>().aL();
            }
            Phase = LoadingPhase.NONE;
        }
        else if (Phase == LoadingPhase.NONE)
        {
            Phase = LoadingPhase.LOADING;
            State.ar<UpdateManager>().LoadConfig(this);
        }
    }
}

public partial class ControlNode
{
    /// <summary>The application's loading phase.</summary>
    public LoadingPhase af()
    {
        return MagicApplication.ag().Phase;
    }
}

/// <summary>
/// Fetches the app config from the update server. A failure is broadcast as the load-error
/// message e.eV: with a network error, a config that cannot be read, or none on a timeout.
/// </summary>
public class UpdateManager : ControlNode
{
    public const float TimeoutSeconds = 20f;

    public static string UpdateBaseUrl
    {
        get { return GameEnvironment.UpdateBaseUrl; }
    }

    public void LoadConfig(MagicApplication application)
    {
        StartCoroutine(Download(application));
    }

    /// <summary>Stops every download.</summary>
    public void aL()
    {
        StopAllCoroutines();
    }

    private IEnumerator Download(MagicApplication application)
    {
        string url = UpdateBaseUrl + "/" + AppConfig.FileName;
        Log.Info(LogCat.GENERAL, "loading " + url);
        WWW www = new WWW(url);
        float timeout = Time.time + TimeoutSeconds;
        while (!www.isDone)
        {
            if (Time.time > timeout)
            {
                Fail(null);
                yield break;
            }
            yield return null;
        }
        if (www.error != null)
        {
            Fail(new e.j(www.error + " (" + url + ")"));
            yield break;
        }
        try
        {
            AppConfig.Load(www.text);
        }
        catch (Exception exception)
        {
            Fail(new e.r("The app config could not be read: " + (exception.InnerException ?? exception).Message));
            yield break;
        }
        application.Phase = LoadingPhase.FINISHED;
    }

    private static void Fail(Exception cause)
    {
        Log.Error(LogCat.GENERAL, "loading failed: " + (cause?.Message ?? "timeout"));
        Broadcast(new e.eV(cause), true);
    }
}
