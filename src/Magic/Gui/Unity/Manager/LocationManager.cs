using Magic.Game.Common.Profile;

namespace Magic.Gui.Unity.Manager
{
    /// <summary>Sets the player's location as the player chose it.</summary>
    public class LocationManager
    {
        public static LocationManager Instance { get; } = new LocationManager();

        /// <summary>Sets the current profile's location (to be sent online when it changed) and saves the profiles.</summary>
        public void SetProfileLocationViaInput(int locationId)
        {
            ProfileManager profiles = State.Get<ProfileManager>();
            XmlPlayer player = profiles.CurrentProfile.Player;
            if (player.Location != locationId)
            {
                player.Location = locationId;
                player.OnlineSaved = false;
            }
            profiles.SaveConfig();
        }
    }
}
