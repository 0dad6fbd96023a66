using System.Collections.Generic;

namespace Magic.Game.Common.Network
{
    /// <summary>Asks the game server for the competition calendar of an edition.</summary>
    public class NetworkCalendar : MessageWrapper
    {
        /// <summary>The calendar as the server sent it (encoded), or null before a valid reply.</summary>
        public string Calendar;

        /// <summary>The real time (LOG.GetRealTime) at which the calendar arrived.</summary>
        public double Realtime;

        public NetworkCalendar(State owner, string editionId) : base(owner)
        {
            Field("edition", editionId);
        }

        protected override void Parse(List<KeyValuePair<string, string>> reply)
        {
            Calendar = Value(reply, "calendar");
            Realtime = LOG.GetRealTime();
        }
    }
}
