using System.Collections.Generic;
using Magic.Game.Common.User;

/// <summary>
/// Bridge to the device's native plug-in named by PluginName. Native plug-ins exist on mobile
/// devices only; elsewhere actions are refused.
/// </summary>
public class PluginManager : State
{
    protected virtual string PluginName
    {
        get { return GetType().Name; }
    }

    public override bool isUsageAllowed()
    {
        return Utility.GetPlatform() == MagicPlatform.MOBILE;
    }

    /// <summary>Runs the action; gives null or the error, and drops the plug-in's answer.</summary>
    public string ExecuteAction(string name, params string[] args)
    {
        string result;
        return ExecuteAction(name, out result, args);
    }

    /// <summary>Runs the action in the native plug-in: null or the error, and its answer in result.</summary>
    protected virtual string ExecuteAction(string name, out string result, params string[] args)
    {
        result = null;
        if (!isUsageAllowed())
        {
            return PluginName + " is not available on " + Utility.GetPlatform();
        }
        result = NativePlugin.Call(PluginName, name, args);
        return null;
    }
}

/// <summary>The device's back key.</summary>
public class AndroidBackEvent
{
}

/// <summary>Local push notifications of the device.</summary>
public class PushMessagePluginManager : PluginManager
{
    protected override string PluginName
    {
        get { return "PushMessagePlugin"; }
    }

    /// <summary>
    /// Records the alarm in the user config (an id keeps its request code when scheduled again)
    /// and hands it to the device, which shows the texts after delaySeconds.
    /// </summary>
    public void ScheduleAlarm(string id, int delaySeconds, string ticker, string title, string message)
    {
        List<ScheduledNotification> scheduled = State.Get<UserConfigManager>().Config.ScheduledNotifications;
        ScheduledNotification notification = scheduled.Find(n => n.Id == id);
        if (notification == null)
        {
            notification = new ScheduledNotification(id, scheduled.Count, ticker, title, message);
            scheduled.Add(notification);
        }
        else
        {
            notification.SetTranslations(ticker, title, message);
        }
        ExecuteAction("ScheduleAlarm", id, notification.RequestCode.ToString(), delaySeconds.ToString(), notification.Translations);
    }
}
