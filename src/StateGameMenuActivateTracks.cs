/*
 * Decides whether each track in TracksToTest is currently enabled for activation. The caller sets
 * TracksToTest (and optionally CustomNetworkMsg), enables the state, and then reads Results.
 * OnEnable fills Results from the stored user configuration when a calendar has already been
 * fetched and no listed track has passed its start since then. Otherwise it sends a
 * NetworkCalendar request through StateNetworkTransfer and waits for it. OnWaitForFinished then
 * stores the new calendar, recomputes every track's result with UpdateTrack and disables the
 * state.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Magic;
using Magic.Game.Common.Network;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;


public class StateGameMenuActivateTracks : State
{
    /// <summary>
    /// Per-track outcome held in Results: every track starts as UNDEFINED in OnEnable, UpdateTrack
    /// sets ACTIVE or INACTIVE, and UPDATE_FAILED is set for all tracks when the calendar transfer
    /// reports an error.
    /// </summary>
    [ObfuscatorSkipTypeAttribute]
    public enum ActivationResult
    {
        RESULT_UNDEFINED = 0,
        RESULT_TRACK_ACTIVE,
        RESULT_TRACK_INACTIVE,
        RESULT_UPDATE_FAILED
    }

    // Parameters
    public List<string> TracksToTest = null;

    /// <summary>
    /// Keyed by the track file names from TracksToTest and rebuilt on every enable that has tracks.
    /// OnDisable leaves it in place so the caller can read it after the state closes.
    /// </summary>
    public Dictionary<string, ActivationResult> Results;

    // Misc
    public double RealtimeSinceLastCalendar = 0.0;

    /// <summary>
    /// Custom Text which is diplayed, instead of the standard network message "Trackdata is being updated..."
    /// </summary>
    public string CustomNetworkMsg = null;


    /// <summary>
    /// Is called, when the state is disabled.
    /// </summary>
    public override void OnDisable()
    {
        // Both inputs are cleared on every disable, so the caller must set TracksToTest again
        // before each activation or OnEnable closes the state at once.
        CustomNetworkMsg = null;
        TracksToTest = null;
        base.OnDisable();
    }

    /// <summary>
    /// Checks the the given track activator entry.
    /// </summary>
    /// <param name="entry">Track configuration from user configuration.</param>
    /// <returns>True, in the case that the activation is in this moment in the past and this moment is in the past of the activation end.</returns>
    public bool CheckTrackActivator(XmlTrackActivatorEntry entry)
    {
        if (entry == null)
        {
            return false;
        }

        // A tournament listed as over counts as inactive whatever its dates say.
        if(Get<StateGameRaceNewGame>().TournamentsThatAreOver.Contains(entry.Id))
        {
            return false;
        }

        DateTime now = DateTime.Now;
        // Uses device local time with strict comparisons, so the exact start or end instant yields
        // false.
        bool isActive = now > entry.LocalStartDate && now < entry.LocalEndDate;

        return isActive;
    }

    /// <summary>
    /// Runs when the node this state waited for finishes; only a StateNetworkTransfer is handled.
    /// </summary>
    public override void OnWaitForFinished(ControlNode node)
    {
        base.OnWaitForFinished(node);

        // if network has finished and contained a proper calendar take over the times
        StateNetworkTransfer transfer = node as StateNetworkTransfer;
        if (transfer != null)
        {
            if (transfer.HadError)
            {
                // A failed transfer marks every requested track as failed instead of falling back
                // to the stored configuration.
                foreach (string trackToTest in TracksToTest)
                {
                    Results[trackToTest] = ActivationResult.RESULT_UPDATE_FAILED;
                }
                Disable();
                return;
            }

            NetworkCalendar nc = transfer.GetRequest<NetworkCalendar>();

            if (nc != null)
            {
                if (nc.Calendar != null)
                {
                    // The server time is taken over before the activation data is replaced, and
                    // the realtime stamp is kept so later enables can skip the request.
                    Get<StateServerTimeManager>().SetResult(nc);

                    Get<UserConfigManager>().Config.TrackActivation.UpdateXml(nc.Calendar);

                    RealtimeSinceLastCalendar = nc.Realtime;
                }

                // Runs even when the response carried no calendar, in which case results come from
                // the configuration as already stored.
                foreach (string trackToTest in TracksToTest)
                {
                    UpdateTrack(trackToTest);
                }

                Disable();
            }
        }
    }

    public bool IsAnyTrackInPast()
    {
        bool isAnyTrackInPast = false;

        foreach (string trackToTest in TracksToTest)
        {
            XmlTrackActivatorEntry tak = GetTrackActivatorEntry(trackToTest);

            if (tak != null)
            {
                // seconds from now to start of the tournament
                double secondsInRealtime = (int)(tak.LocalStartDate - Get<StateServerTimeManager>().ServerTimeLocal).TotalSeconds;

                LOG.Info(LogCat.TRACK_ACTIVATION, secondsInRealtime + " seconds until " + trackToTest + " gets activated");

                if (secondsInRealtime > 0.0)
                {
                    LOG.Info(LogCat.TRACK_ACTIVATION, trackToTest + " is still not active");
                    double timeSinceLastCalendar = LOG.GetRealTime() - RealtimeSinceLastCalendar;
                    LOG.Info(LogCat.TRACK_ACTIVATION, "it has been " + timeSinceLastCalendar + " seconds since the last getCompetitionCalendar");
                    // Example: a start 120 s away and a calendar fetched 150 s of real time ago
                    // gives 150 > 120, so the cached data is treated as stale and a new calendar
                    // is requested.
                    if (timeSinceLastCalendar > secondsInRealtime)
                    {
                        isAnyTrackInPast = true;
                        break;
                    }
                }
                else
                {
                    // tourament track was activated before - keep current result
                }
            }
        }
        return isAnyTrackInPast;
    }

    /// <summary>
    /// Is called, when the state is enabled.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // Without tracks there is nothing to test, and Results keeps whatever it held before.
        if (TracksToTest == null)
        {
            Disable();
            return;
        }

        this.IsModal = true;
        // Dictionary.Add throws on a repeated name, so TracksToTest must not contain duplicates.
        Results = new Dictionary<string, ActivationResult>();
        foreach (string trackToTest in TracksToTest)
        {
            Results.Add(trackToTest, ActivationResult.RESULT_UNDEFINED);
        }

        // A stamp of 0.0 means no calendar has been received yet, which always forces the network
        // request.
        if ((RealtimeSinceLastCalendar > 0.0) && !IsAnyTrackInPast())
        {
            LOG.Info(LogCat.TRACK_ACTIVATION, "no update needed, assigning result directly");

            foreach (string trackToTest in TracksToTest)
            {
                UpdateTrack(trackToTest);
            }
            Disable();
            return;
        }

        string editionName = Get<GameArgumentsBase>().Edition.Id; // only versus tracks can be activated on this way
        // The default profile sends the request silently and suppresses error display; other
        // profiles use the visible request.
        if (Get<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            Get<StateNetworkTransfer>().SetSilentRequest(new NetworkCalendar(this, editionName));
            Get<StateNetworkTransfer>().SilentError = true;
        }
        else
        {
            Get<StateNetworkTransfer>().SetRequest(new NetworkCalendar(this, editionName));
        }
        if (!string.IsNullOrEmpty(CustomNetworkMsg))
        {
            Get<StateNetworkTransfer>().CustomSendingText = CustomNetworkMsg;
        }
        WaitFor<StateNetworkTransfer>();
    }

    // Private members
    private XmlTrackActivatorEntry GetTrackActivatorEntry(string trackFile)
    {
        int trackId = Get<GameArgumentsBase>().GetTrackIdForFile(trackFile);
        List<XmlTrackActivatorEntry> tracks = Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList();
        // Only qualifier entries are matched, and the first one with the track's id wins; null
        // when none exists.
        return tracks.Find(t => t.TrackId == trackId && t.IsQualifier);
    }

    private void UpdateTrack(string trackToTest)
    {
        bool isEnabled = false;
        XmlTrackActivatorEntry tak = GetTrackActivatorEntry(trackToTest);
        if (tak != null)
        {
            isEnabled = tak.IsEnabled;
        }

        // A track without a qualifier entry counts as inactive.
        Results[trackToTest] = isEnabled ? ActivationResult.RESULT_TRACK_ACTIVE : ActivationResult.RESULT_TRACK_INACTIVE;

        if (Results[trackToTest] == ActivationResult.RESULT_TRACK_ACTIVE)
        {
            if(Get<IabManager>().Inventory != null)
            {
                // Each active result adds one "activatetrack" product for this track, but only
                // while an inventory is loaded.
                Get<IabManager>().Inventory.AddProduct("activatetrack", 0, trackToTest, 1, true);
            }
        }
    }
}
