// Stand-in for the native plug-ins of the device (web view, push messages): there is no device,
// so each action is only logged.

/// <summary>The native side of the plug-ins.</summary>
public static class NativePlugin
{
    /// <summary>Logs the plug-in's action with its arguments and answers nothing.</summary>
    public static string Call(string plugin, string action, string[] args)
    {
        Log.Info(LogCat.PLUGINS, "native " + plugin + "." + action + "(" + string.Join(", ", args) + ")");
        return null;
    }
}
