/*
 * Schedules local push notifications on mobile for upcoming track unlocks, tournament starts, and
 * sale starts and ends, all read from the game edition config. Execute starts a coroutine whose
 * body reaches no yield before its final yield break, so the whole pass runs in one step. The
 * coroutine then sets a flag and exits the state, so later Execute calls leave at once. Each alarm
 * delay is a whole number of seconds, measured against the server-time manager's clock or the
 * device clock shifted by its offset. Each helper builds its texts from localized keys with
 * placeholders replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.User;

public class StateScheduleNotifications : State
{
    private const string SaleStartIdentifier = "salestart";
    private const string SaleEndIdentifier = "saleend";
    private const string NewTrackIdentifier = "newtrack";
    private const string TournamentStartIdentifier = "tournamentstart";

    /// <summary>
    /// Scheduling window: 3 × 30 × 24 × 3600 = 7,776,000 seconds, about 90 days. Track, tournament
    /// and sale-start alarms further away than this are skipped.
    /// </summary>
    private const int ScheduleNotificationsRangeSeconds = 3 * 30 * 24 * 3600; // 3 months

    private IEnumerator m_ScheduleNotificationsCoroutine;

    private bool m_ScheduleNotificationsTriggered;

    public StateScheduleNotifications()
        : base()
    {
    }

    /// <summary>
    /// Execute this state and go back when it's done.
    /// </summary>
    public override void Execute()
    {
        base.Execute();

        // Only mobile schedules alarms, and only once per state instance. Otherwise the state
        // exits without starting the coroutine.
        if (Utility.GetPlatform() != MagicPlatform.MOBILE || m_ScheduleNotificationsTriggered)
        {
            this.Exit();
            return;
        }

        // A previous enumerator left in the field is stopped before a fresh one replaces it. The
        // new one is kept so FinishTrackPushNotificationCoroutine can drive it.
        if (m_ScheduleNotificationsCoroutine != null)
        {
            StopCoroutine(m_ScheduleNotificationsCoroutine);
        }

        m_ScheduleNotificationsCoroutine = TrackPushNotificationScheduleCoroutine();
        StartCoroutine(m_ScheduleNotificationsCoroutine);
    }

    /// <summary>
    /// Runs the stored enumerator to its end on the calling thread, so scheduling completes without
    /// waiting for the coroutine scheduler. It returns at once if Execute never created one, and
    /// MoveNext returns false immediately if the coroutine already finished.
    /// </summary>
    public void FinishTrackPushNotificationCoroutine()
    {
        if (m_ScheduleNotificationsCoroutine == null)
        {
            return;
        }

        while (m_ScheduleNotificationsCoroutine.MoveNext())
        {
            // iterate to the end of the Coroutine
        }
    }

    private IEnumerator TrackPushNotificationScheduleCoroutine()
    {
        GameArgumentsBase args = State.GetFromControlNode<GameArgumentsBase>();
        XmlGameEdition appEdition = (XmlGameEdition)args.GetAppEdition();

        List<XmlTrackSetting> trackSettings = appEdition.GetTrackSettings();

        trackSettings.RemoveAll(t => t.IsUnlockedOverTime() == true);

        List<XmlTrackActivatorEntry> activators = appEdition.TrackUnlock.GetActiveClientActivators();
        // FindAll returns a new list, so removing entries from activators inside the loop below
        // does not disturb this enumeration.
        List<XmlTrackActivatorEntry> stdActivators = activators.FindAll(o => !o.IsQualifier);

        foreach (var itemStdActivator in stdActivators)
        {
            bool result = SchedulePushNotificationForTrack(itemStdActivator);
            if (result)
            {
                activators.Remove(itemStdActivator);

                string name = args.GetTrackIdAssetBundle(itemStdActivator.TrackId);
                XmlTrackSetting trackSetting = trackSettings.Find(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

                if (trackSetting != null)
                {
                    trackSettings.Remove(trackSetting);
                }
            }
        }

        // Qualifier activators get alarms too, but their results are not used to remove anything.
        var qualifierActivators = activators.FindAll(o => o.IsQualifier);

        foreach (var itemQualifier in qualifierActivators)
        {
            SchedulePushNotificationForTrack(itemQualifier);
        }

        // Holds tournament entity ids that already got an alarm. An id is recorded only on
        // success, so if one activator of an entity is outside the window, a later activator of
        // the same entity can still schedule. Example: entries A (entity 5, in 200 days), B
        // (entity 5, in 2 days) and C (entity 5, in 9 days) give one alarm, for B.
        List<int> addedTournamentEntityIds = new List<int>();

        foreach (var item in appEdition.TrackUnlock.Tournaments.Activators)
        {
            if (addedTournamentEntityIds.Contains(item.TournamentEntityId))
            {
                continue;
            }

            bool result = SchedulePushNotificationForTournament(item);
            if (result)
            {
                addedTournamentEntityIds.Add(item.TournamentEntityId);
            }
        }

        var billing = appEdition.GetAppUpdate<XmlInAppBilling>();

        foreach (var item in billing.Articles)
        {
            if (!item.SaleDefinition.Sales.IsNullOrEmpty())
            {
                // salesCount is the index of the sale within its article and is appended to both
                // alarm ids. An article "x" with two sales gets "salestartx0" and "salestartx1"
                // plus matching "saleend" ids.
                int salesCount = 0;
                foreach (var itemSale in item.SaleDefinition.Sales)
                {
                    SchedulePushNotificationForSale(itemSale, item.Id, salesCount);
                    SaleExpirationNotification(itemSale, item.Id, salesCount);
                    ++salesCount;
                }
            }
        }

        // Set before exiting so a later Execute on this instance exits without rescheduling.
        m_ScheduleNotificationsTriggered = true;
        this.Exit();
        yield break;
    }

    private bool SchedulePushNotificationForTrack(XmlTrackActivatorEntry activator)
    {
        // The start date is shifted by ServerTimeDiffMs, the device clock minus the received
        // server time, and then compared with DateTime.Now. Dates in the past, exactly now, or
        // beyond the window return false and schedule nothing.
        DateTime activationDate = activator.LocalStartDate.AddMilliseconds(State.GetFromControlNode<StateServerTimeManager>().ServerTimeDiffMs);
        double deltaSeconds = (activationDate - DateTime.Now).TotalSeconds;
        bool isRangeValid = deltaSeconds > 0 && deltaSeconds <= ScheduleNotificationsRangeSeconds;

        if (isRangeValid)
        {
            // The cast truncates, so 3600.9 seconds becomes a 3600-second delay.
            int diff = (int)deltaSeconds;
            string ticker = Localization.Get("LocalPushNotification.newtrack.Ticker");
            string title = Localization.Get("LocalPushNotification.newtrack.Title");
            string message = Localization.Get("LocalPushNotification.newtrack.Message");

            string track = State.GetFromControlNode<GameArgumentsBase>().GetTrackIdAssetBundle(activator.TrackId);
            string infoString = Localization.Get(track);

            ticker = ticker.Replace("%track%", infoString);
            message = message.Replace("%track%", infoString);

            // The alarm id is "newtrack" plus the track bundle name.
            State.GetFromControlNode<PushMessagePluginManager>().ScheduleAlarm(NewTrackIdentifier + track, diff, ticker, title, message);
            return true;
        }

        return false;
    }

    private bool SchedulePushNotificationForTournament(XmlTrackActivatorEntry activator)
    {
        // This uses the same window test as for tracks: only a start strictly after now and within
        // the window schedules an alarm.
        DateTime startDate = activator.LocalStartDate.AddMilliseconds(State.GetFromControlNode<StateServerTimeManager>().ServerTimeDiffMs);
        double deltaSeconds = (startDate - DateTime.Now).TotalSeconds;
        bool isRangeValid = deltaSeconds > 0 && deltaSeconds <= ScheduleNotificationsRangeSeconds;

        if (!isRangeValid)
        {
            return false;
        }

        int diff = (int)deltaSeconds;
        string ticker = Localization.Get("LocalPushNotification.tournamentstart.Ticker");
        string title = Localization.Get("LocalPushNotification.tournamentstart.Title");
        string message = Localization.Get("LocalPushNotification.tournamentstart.Message");

        string track = State.GetFromControlNode<GameArgumentsBase>().GetTrackIdAssetBundle(activator.TrackId);
        string trackName = Localization.Get(track);

        ticker = ticker.Replace("%track%", trackName);
        message = message.Replace("%track%", trackName);

        // The alarm id is "tournamentstart" plus the track bundle name and the entry's id, so two
        // tournaments on one track get their own alarms.
        State.GetFromControlNode<PushMessagePluginManager>().ScheduleAlarm(TournamentStartIdentifier + track + activator.Id, diff, ticker, title, message);

        return true;
    }

    private bool SaleExpirationNotification(XmlInAppSale sale, string id, int salesCount)
    {
        // Forever sales and sales that have ended by the current server UTC time get no end alarm.
        // Neither do sales whose end-notification moment has already passed.
        DateTime serverDateTime = State.GetFromControlNode<StateServerTimeManager>().CurrentServerTimeUtc;
        if (sale.IsForever() || sale.HasEnded(serverDateTime))
        {
            return false;
        }

        if (sale.HasEndNotificationExpired(serverDateTime))
        {
            return false;
        }

        DateTime serverTimeLocal = State.GetFromControlNode<StateServerTimeManager>().CurrentServerTime;
        // The delay is measured from the server's current local time, not DateTime.Now. Unlike the
        // start alarm, it has no upper window limit.
        double deltaSeconds = (sale.EndNotificationDateLocal - serverTimeLocal).TotalSeconds;
        int diff = (int)deltaSeconds;

        string ticker = Localization.Get("LocalPushNotification.saleend.Ticker");
        string title = Localization.Get("LocalPushNotification.saleend.Title");
        string message = Localization.Get("LocalPushNotification.saleend.Message");

        ticker = PreparePushMessage(ticker, sale, id);
        title = PreparePushMessage(title, sale, id);
        message = PreparePushMessage(message, sale, id);

        State.GetFromControlNode<PushMessagePluginManager>().ScheduleAlarm(SaleEndIdentifier + id + salesCount, 
            diff, ticker, title, message);

        return true;
    }

    private bool SchedulePushNotificationForSale(XmlInAppSale sale, string id, int salesCount)
    {
        DateTime currentUtcDateTime = State.GetFromControlNode<StateServerTimeManager>().CurrentServerTimeUtc;
        // Running or forever sales get no start alarm, and neither do sales that do not start in
        // the future by server UTC time.
        if (sale.IsForever() || sale.IsRunning(currentUtcDateTime))
        {
            return false;
        }

        if (!sale.StartsInFuture(currentUtcDateTime))
        {
            return false;
        }

        double deltaSeconds = (sale.StartDateLocal - State.GetFromControlNode<StateServerTimeManager>().CurrentServerTime).TotalSeconds;
        // Zero is accepted here, unlike in the track and tournament checks. A delta of 7,776,000
        // passes; 7,776,001 does not.
        bool isRangeValid = deltaSeconds >= 0 && deltaSeconds <= ScheduleNotificationsRangeSeconds;

        if (!isRangeValid)
        {
            return false;
        }

        int diff = (int)deltaSeconds;

        string ticker = Localization.Get("LocalPushNotification.salestart.Ticker");
        string title = Localization.Get("LocalPushNotification.salestart.Title");
        string message = Localization.Get("LocalPushNotification.salestart.Message");

        ticker = PreparePushMessage(ticker, sale, id);
        title = PreparePushMessage(title, sale, id);
        message = PreparePushMessage(message, sale, id);

        State.GetFromControlNode<PushMessagePluginManager>().ScheduleAlarm(SaleStartIdentifier + id + salesCount, diff, ticker, title, message);

        return true;
    }

    /// <summary>
    /// Fills the shared placeholders: %itemname% with the localized shop title for the article id,
    /// %p% with the discount plus a percent marker, and %h% with the duration in whole hours.
    /// </summary>
    private string PreparePushMessage(string message, XmlInAppSale sale, string id)
    {
        string itemName = Localization.Get("StateGameShop.TextTitle." + id);
        // Outside the editor the percent marker is the escaped form %25; in the editor it is a
        // plain %. A Discount of 30 gives "30%25" on device and "30%" in the editor.
        string percentageReplaceString = "%25";

        if (UnityEngine.Application.isEditor)
        {
            percentageReplaceString = "%";
        }

        message = message.Replace("%itemname%", itemName);
        message = message.Replace("%p%", Convert.ToString(sale.Discount) + percentageReplaceString);
        // The int cast drops the fraction, so 47.9 hours shows as 47.
        message = message.Replace("%h%", Convert.ToString((int)sale.DurationInHours));

        return message;
    }
}
