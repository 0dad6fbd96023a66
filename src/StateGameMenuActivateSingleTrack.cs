/*
 * Checks whether a single track is active by running StateGameMenuActivateTracks for that one
 * track, then storing its result and showing a message or error. When the activator is disabled in
 * settings, the result is set to TRACK_ACTIVE and the state mutes without showing anything.
 * Closing the shown message or error mutes the state, so callers read Result afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activates a single track and shows the result.
/// This is a state because it shows child states.
/// </summary>

public class StateGameMenuActivateSingleTrack : State
{
    public string Track;

    public StateGameMenuActivateTracks.ActivationResult Result;

    public override void OnChildClose(ControlNode child)
    {
        base.OnChildClose(child);

        if (child is StateMessage || child is StateError)
        {
            Mute();
            return;
        }

        StateGameMenuActivateTracks activateTrackChild = child as StateGameMenuActivateTracks;
        if (activateTrackChild != null)
        {
            // A missing result map sets RESULT_UNDEFINED and mutes the state.
            if (activateTrackChild.Results == null)
            {
                Logger.LogError(LogCat.TRACK_ACTIVATION, "result is undefined for track " + Track);
                Result = StateGameMenuActivateTracks.ActivationResult.RESULT_UNDEFINED;
                Mute();
                return;
            }

            if (activateTrackChild.Results.ContainsKey(Track))
            {
                Result = activateTrackChild.Results[Track];
                CheckResult(Track);
            }
        }
    }

    public override void Init()
    {
        base.Init();

        // build OSD
        string msg = Loca.Get("StateGameMenuActivateTracks.Text.ActivatingTrack");
        msg = msg.Replace("%track%", Loca.Get(Track));

        // The localized message is built first but only used as the transfer's custom text when
        // the activator runs.
        if (MagicSettings.TRACK_ACTIVATOR_ENABLED == false)
        {
            Result = StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE;

            Mute();
            return;
        }

        FindControlNode<StateGameMenuActivateTracks>().CustomNetworkMsg = msg;
        FindControlNode<StateGameMenuActivateTracks>().TracksToTest = new List<String>{Track,};
        ShowChildState<StateGameMenuActivateTracks>();
    }

    /// <summary>
    /// Formats with the short date and time pattern ("g") of a culture built from the edition's
    /// country code and the user's language.
    /// </summary>
    private string DatetimeDescription(DateTime date)
    {
        string language = FindControlNode<UserConfigManager>().Config.Language;
        string countryCode = FindControlNode<GameArgumentsBase>().Edition.Culture;
        System.Globalization.CultureInfo locaDateTime = CultureInfoFactoryMethod.CreateCultureInfo(countryCode, language);
        return date.ToString("g", locaDateTime);
    }

    /// <summary>
    /// Finds the first qualifier entry whose id matches the server track id, or null when none
    /// matches.
    /// </summary>
    private XmlTrackActivatorEntry GetSelectedCompetition(string track)
    {
        int trackId = FindControlNode<GameArgumentsBase>().GetServerModeTrackId(track);
        List<XmlTrackActivatorEntry> events = new List<XmlTrackActivatorEntry>(FindControlNode<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks);

        return events.Find(e => e.TrackId == trackId && e.IsQualifier == true);
    }

    private void CheckResult(string track)
    {
        // A failed update shows an error and skips the competition lookup.
        if (Result == StateGameMenuActivateTracks.ActivationResult.RESULT_UPDATE_FAILED)
        {
            // update must be successful
            ShowChildState<StateError>().Text.Text = Loca.Get("StateGameMenuActivateTracks.Text.UpdateFailed");
            return;
        }
        
        // create OSD
        DateTime competitionStart = System.DateTime.Now;

        bool isActive = false;
        bool trackFound = false;

        XmlTrackActivatorEntry selectedEntry = GetSelectedCompetition(track);
        if (selectedEntry != null)
        {
            trackFound = true;
            isActive = selectedEntry.IsEnabled;
            competitionStart = selectedEntry.LocalStartDate;
        }
        
        string subKey = "StateGameMenuActivateTracks.Text";
        // Chooses ResultNoCompetition without an entry, else ResultEnabled or ResultDisabled by
        // the entry's IsEnabled flag. Only the enabled case counts as success.
        string msg = Loca.Get(subKey + (trackFound == false ? ".ResultNoCompetition" : isActive ? ".ResultEnabled" : ".ResultDisabled"));

        string trackName = Loca.Get(track);
        msg = msg.Replace("%track%", trackName);

        bool success = trackFound && isActive;

        // also display the remaining timespan until competition start
        if (trackFound == true && isActive == false)
        {
            // the datetime was saved in UTC -> convert this datetime to local time
            DateTime competitionStartLocal = competitionStart.AddMilliseconds(FindControlNode<StateServerTimeManager>().ServerTimeDiffMs);
            // The elapsed time since the shifted start is negated, so a positive difference means
            // the start lies ahead. Example: start two hours ahead → difference = 2 h.
            long resultTimeMs = (System.DateTime.Now.Ticks - competitionStartLocal.Ticks) / TimeSpan.TicksPerMillisecond;

            TimeSpan difference = TimeSpan.FromMilliseconds(resultTimeMs * -1);
            Logger.LogInfo(LogCat.TRACK_ACTIVATION, "diff to competition: " + difference.TotalSeconds);

            string msgDiff;
            // shorter than 6 hours
            if (difference.TotalHours > 0 && difference.TotalHours < 6) {
                msgDiff = Loca.Get("StateGameMenuActivateTracks.Text.Span");
                string span = difference.Hours.ToString("00") + ":" + difference.Minutes.ToString("00") + ":" + difference.Seconds.ToString("00");
                msgDiff = msgDiff.Replace("%timespan%", span);
            } else {
                msgDiff = Loca.Get("StateGameMenuActivateTracks.Text.Date");
                msgDiff = msgDiff.Replace("%date%", DatetimeDescription(competitionStart));
            }

            msg = msg + " " + msgDiff;
        }

        // A successful check shows a message; every other outcome shows an error.
        if (success == true) {
            ShowChildState<StateMessage>().Text.Text = msg;
        } else {
            ShowChildState<StateError>().Text.Text = msg;
        }
    }
}
