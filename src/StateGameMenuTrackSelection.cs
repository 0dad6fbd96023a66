/// <summary>The track selection screen: the track chosen there.</summary>
public class StateGameMenuTrackSelection : State
{
    public class TrackEntry
    {
        /// <summary>The track's tournament entry of the calendar, with its qualification time; null without one.</summary>
        public XmlTrackActivatorEntry TrackTimes;
    }

    /// <summary>The track chosen last, or null.</summary>
    public TrackEntry SelectedTrack;
}
