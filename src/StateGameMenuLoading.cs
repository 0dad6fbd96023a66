/*
 * Shows the loading screen for the configured track: the loading image, the track name and country
 * flag, and a description line made of the game mode and the weather. During Initialize it builds
 * a pool of localized hint texts from three key families and fills in placeholders such as the
 * next tournament track, its date and a qualification lap time. UpdateOrdered shows a new hint
 * every HINT_DURATION seconds. Each shown hint is removed from the pool, so none repeats within
 * one activation. The last shown hint and the seen hints are written into the user config, which
 * shapes the pool the next time.
 */
using Magic;
using Magic.Game.Common.User;
using Magic.Game.Common.User.Purchase;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Xml;

using UnityEngine;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using DebugTools;


[Serializable]
public class StateGameMenuLoading : StateLoading
{
    /// <summary>
    /// Seconds each hint stays visible before UpdateOrdered replaces it.
    /// </summary>
    public const float HINT_DURATION = 10.0f;	// sec

    public Canvas CanvasHint;
    public Text TextHint;
    public Image ImageLoadingscreen;
    public Image ImageFlag;
    public Label LabelTrack;
    public Label LabelDescription;

    protected XmlGameUserConfig mConfig;

    private List<LoadingHintEntry> mHintEntries = null;
    protected bool mParallelTrack = false;

    private float mTimeSinceLastHintChange = 0.0f;
    private bool mUpdateHint = false;

    private System.Random mRnd = new System.Random();

    /// <summary>
    /// SeenDefault marks hints from the game-mode/race-type family; only these are recorded in
    /// SeenLoadingHints when shown.
    /// </summary>
    private struct LoadingHintEntry
    {
        public bool SeenDefault;
        public string Id;
        public string Text;

        public LoadingHintEntry(KeyValuePair<string, string> pair, bool seenDefault)
        {
            Id = pair.Key;
            Text = pair.Value;
            SeenDefault = seenDefault;
        }
    }

    /// <summary>
    /// Is called, when the state is disabled.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
		// Runs after base.OnDisable so bundles loaded for the loading image and flag can be
		// released once the screen is gone.
		AssetBundleManager.RemoveUnusedAssetBundles();
        mUpdateHint = false;
    }

    /// <summary>
    /// Is called, when the state is enabled.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        mUpdateHint = true;
        mTimeSinceLastHintChange = 0.0f;

        mConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;

        // A parallel track makes GetGameMode show the parallel mode name instead of the configured
        // game mode.
        mParallelTrack = (Get<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(mConfig.TrackName);

        string trackHintText = string.Empty;

        // Image, track label, flag and the game-mode part of the description are filled only when
        // a loading image control exists; otherwise the description holds just the weather.
        if (ImageLoadingscreen != null)
        {
            Texture2D loadingscreen = GetTrackLoadingScreen(mConfig.TrackName);
            if (loadingscreen != null)
            {
                ImageLoadingscreen.Texture = loadingscreen;
            }

            LabelTrack.Set(InternationalManager.GetString(mConfig.TrackName));
            trackHintText = GetGameMode() + ", ";
            XmlAppEdition appEdition = Get<GameArgumentsBase>().Edition;
            XmlAppTrack track = appEdition.GetTrack(mConfig.TrackName);
            Texture2D flag = null;
            if (track != null)
            {
                string countryFlag = appEdition.GetTrack(mConfig.TrackName).Country;
                flag = AssetBundleManager.Load(this, "Gui/Textures/Avatar/Flag/" + countryFlag + ".png", true) as Texture2D;
            }

            if (flag != null)
            {
                ImageFlag.Texture = flag;
            }
        }

        // Hints are built only while ModeGameValidation is not done; without them
        // ShowNewLoadingHint finds an empty pool and does nothing.
        if (!Get<ModeGameValidation>().IsDone())
        {
            GenerateHintsFromResources();
        }

        // Example: with a loading image the description reads "<mode>, <weather>".
        trackHintText += GetWeatherString(mConfig.Weather);
        LabelDescription.Set(trackHintText);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (mUpdateHint)
        {
            mTimeSinceLastHintChange += Time.deltaTime;

            // The timer restarts from zero rather than keeping the overshoot, so each hint lasts
            // at least HINT_DURATION seconds.
            if (mTimeSinceLastHintChange >= HINT_DURATION)
            {
                mTimeSinceLastHintChange = 0.0f;
                ShowNewLoadingHint();
            }
        }
    }

    protected virtual Texture2D GetTrackLoadingScreen(string trackName)
    {
        return AssetBundleManager.Load(this, "Gui/Textures/Loading" + GetTrackLoadingScreenUnityName(trackName) + ".jpg", true) as Texture2D;
    }

    protected string GetTrackLoadingScreenUnityName(string trackFile)
    {
        // Uses the edition's UnityTrack name for the asset when the track defines one; otherwise
        // the track file name itself.
        XmlAppTrack track = Get<GameArgumentsBase>().Edition.GetTracks().Find(t => t.Name.Equals(trackFile));
        string result = trackFile;
        if (track != null && !string.IsNullOrEmpty(track.UnityTrack))
        {
            result = track.UnityTrack;
        }
        return result;
    }

    /// <summary>
    /// Replaces placeholders with appropriate system strings (like gamemode)
    /// </summary>
    protected virtual string ReplaceSystemPlaceholders(string input)
    {
        // Returns the text unchanged here; subclasses override it to fill in system values before
        // display.
        return input;
    }

    private string DateTimeToFormattedString(DateTime date)
    {
        string languageCode = Get<UserConfigManager>().Config.Language;
        string edition = Get<GameArgumentsBase>().Edition.Culture;
        CultureInfo culture = International.GetCultureInfo(edition, languageCode);
        // The "g" format gives the general short date and time pattern for the culture built from
        // the edition culture and the user's language.
        return date.ToString("g", culture);
    }

    private string GetGameMode()
    {
        if (mParallelTrack)
        {
            return InternationalManager.GetString("StateMenuModeSelection.ModeParallel");
        }
        return InternationalManager.GetString("StateMenuModeSelection." + mConfig.GameMode);
    }

    private XmlTrackActivatorEntry GetNextTrackTime()
    {
        DateTime nowUtc = DateTime.UtcNow;

        // Server time is preferred once received, so the result does not depend on the device
        // clock.
        if (Get<StateServerTimeManager>().Received)
        {
            nowUtc = Get<StateServerTimeManager>().CurrentServerTimeUtc;
        }

        List<XmlTrackActivatorEntry> allTracks = mConfig.TrackActivation.GetDecoded().Tracks.ToList<XmlTrackActivatorEntry>();

        // Keeps non-qualifier entries whose start still lies ahead; sorting by start then makes
        // index 0 the next upcoming one.
        List<XmlTrackActivatorEntry> runningTracks = allTracks.FindAll(t => t.IsQualifier == false && nowUtc < t.StartDateUtc);

        runningTracks.Sort(delegate(XmlTrackActivatorEntry x, XmlTrackActivatorEntry y)
        {
            return x.StartDateUtc.CompareTo(y.StartDateUtc);
        });

        if (runningTracks.Count > 0)
        {
            return runningTracks[0];
        }

        return null;
    }

    private void GenerateHintsFromResources()
    {
        if (TextHint == null)
        {
            return;
        }

        mHintEntries = new List<LoadingHintEntry>();

        string lastHint = mConfig.LastLoadingHint;

        XmlTrackActivatorEntry nextTrackTime = GetNextTrackTime();

        StateGameMenuTrackSelection.TrackEntry trackEntry = Get<StateGameMenuTrackSelection>().SelectedTrack;
        // Index of the hint to show first; it stays -1, meaning a random pick, when every added
        // mode hint has been seen.
        int mostProbableNextHint = -1;

        // First family: keys formed from the hint control's id followed by digits; these entries
        // are never recorded as seen.
        List<KeyValuePair<string, string>> list = InternationalManager.GetStrings("^" + TextHint.Id + ".\\d+");

        foreach (KeyValuePair<string, string> pair in list)
        {
            // Every family skips the previously shown key, so the first hint differs from the one
            // shown last time.
            if (lastHint == pair.Key)
            {
                continue;
            }
            LoadingHintEntry hintEntry = new LoadingHintEntry(pair, false);
            // Hints naming the next tournament track are dropped when no upcoming tournament
            // exists.
            if (hintEntry.Text.Contains("%tournamenttrack%"))
            {
                if (nextTrackTime != null)
                {
                    hintEntry.Text = hintEntry.Text.Replace("%tournamenttrack%", InternationalManager.GetString(nextTrackTime.TrackName));
                }
                else
                {
                    // if there will be no nexttrack time, skip this one
                    continue;
                }
            }
            mHintEntries.Add(hintEntry);
        }

        list = InternationalManager.GetStrings("^StateLoading." + mConfig.GameMode + "." + mConfig.RaceType);

        foreach (KeyValuePair<string, string> pair in list)
        {
            if (lastHint == pair.Key)
            {
                continue;
            }
            LoadingHintEntry hintEntry = new LoadingHintEntry(pair, true);
            bool add = true;
            // The postfix is the key part after the last dot; "Bonus" and "NonBonus" select hints
            // for tracks with and without qualification times.
            int lastDotPos = hintEntry.Id.LastIndexOf(".");
            string postfix = hintEntry.Id.Substring(lastDotPos + 1, hintEntry.Id.Length - lastDotPos - 1);

            if (trackEntry != null && trackEntry.TrackTimes != null)
            {
                if(postfix.Equals("Bonus"))
                {
                    add = false;
                }
                int qualificationThreshold = trackEntry.TrackTimes.QualificationThreshold;
                // The threshold is in milliseconds and is formatted as minutes:seconds: 83456 ms
                // gives 83.456 s, 1 minute and 23.456 left, so "1:23.456".
                float lapDurationInSec = qualificationThreshold / 1000.0f;
                int minutes = (int)(lapDurationInSec / 60);
                lapDurationInSec = lapDurationInSec - (minutes * 60);
                string timeString = minutes + ":" + lapDurationInSec.ToString("00.000");
                hintEntry.Text = hintEntry.Text.Replace("%time%", timeString);
            } else
            {
                if (postfix.Equals("NonBonus"))
                {
                    add = false;
                }
            }

            if (add)
            {
                mHintEntries.Add(hintEntry);
                bool seen = mConfig.SeenLoadingHints.Contains(pair.Key);
                if (!seen)
                {
                    // Later unseen hints overwrite earlier ones, so the last unseen one added is
                    // shown first; its index stays valid because later additions only append.
                    mostProbableNextHint = mHintEntries.Count - 1;
                }
            }
        }

        list = InternationalManager.GetStrings("StateLoading.TournamentHint." + mConfig.GameMode);

        // Tournament hints need the next upcoming entry for the %track% and %date% placeholders
        // and are skipped entirely without one.
        if (nextTrackTime != null)
        {

            foreach (KeyValuePair<string, string> pair in list)
            {
                if (lastHint == pair.Key)
                {
                    continue;
                }

                LoadingHintEntry hintEntry = new LoadingHintEntry(pair, false);

                hintEntry.Text = hintEntry.Text.Replace("%track%", InternationalManager.GetString(nextTrackTime.TrackName));
                hintEntry.Text = hintEntry.Text.Replace("%date%", DateTimeToFormattedString(nextTrackTime.LocalStartDate));

                mHintEntries.Add(hintEntry);
            }
        }

        // Shows the first hint immediately instead of waiting for the first interval.
        ShowNewLoadingHint(mostProbableNextHint);
    }

    private void ShowNewLoadingHint(int location = -1)
    {
        // Once the pool is used up, the current hint simply stays on screen.
        if (mHintEntries == null || mHintEntries.Count == 0)
        {
            return;
        }

        if (location < 0)
        {
            location = mRnd.Next(0, mHintEntries.Count);
        }

        LoadingHintEntry hintEntry = mHintEntries[location];

        // Recording a hint as seen means it no longer qualifies as the preferred first hint in
        // later loads.
        if (hintEntry.SeenDefault && !mConfig.SeenLoadingHints.Contains(hintEntry.Id))
        {
            mConfig.SeenLoadingHints.Add(hintEntry.Id);
        }

        TextHint.Set(ReplaceSystemPlaceholders(hintEntry.Text));
        // Stored in the config but not saved here.
        mConfig.LastLoadingHint = mHintEntries[location].Id;

        // Removing the shown entry guarantees no repeat until the state is initialized again.
        mHintEntries.RemoveAt(location);
    }


    private string GetWeatherString(int weather)
    {
        // Config values 2 and 4 select the ICE and SNOW names; any other value falls back to SUN.
        switch (mConfig.Weather)
        {
            case 2: return InternationalManager.GetString(Weather.ICE.ToString());
            case 4: return InternationalManager.GetString(Weather.SNOW.ToString());
            default: return InternationalManager.GetString(Weather.SUN.ToString());
        }
    }
}
