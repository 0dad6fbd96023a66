/*
 * Keeps one offline record per player nickname, matched to the profile selected in ProfileManager.
 * GetOrCreateProfile reuses an exact nickname match. Failing that, it renames a "DefaultUser"
 * placeholder, and as a last resort it builds a record from the template and appends it.
 */
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using e;

public class OfflineProfileManager : GameConfigManager<XmlOfflineProfiles>
{
    public XmlOfflineProfile CurrentProfile
    {
        get
        {                                    
            if (Config.ProfilList == null)
                Config.ProfilList = new List<XmlOfflineProfile>();

            string nick = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
            // string.Equals here is ordinal and case-sensitive, compared against the nickname of
            // ProfileManager's current profile.
            XmlOfflineProfile profile = Config.ProfilList.Find(op => op.Nickname.Equals(nick));
            
            if (profile == null)
                profile = GetOrCreateProfile(nick);

            return profile;
        }
    }

    public XmlOfflineProfile DefaultProfile
    {
        get
        {
            if(Config == null)
            {
                eO.K();
                return null;
            }

            return Config.DefaultProfile;
        }
    }

    public XmlOfflineProfile GetOrCreateProfile(string nick)
    {
        XmlOfflineProfile addedProfile = null;
        for (int i = 0; i < Config.ProfilList.Count; i++)
        {
            if (Config.ProfilList[i].Nickname == nick)
            {
                addedProfile = Config.ProfilList[i];
                break;
            }
        }

        if (addedProfile == null)
        {
            // A placeholder already in the list is renamed in place rather than added again, so no
            // second entry appears.
            addedProfile = ModifyNew(nick);
            if (addedProfile == null)
            {
                addedProfile = CreateProfile(nick);
                Config.ProfilList.Add(addedProfile);
            }
        }

        return addedProfile;
    }

    public virtual XmlOfflineProfile CreateProfile(string nick)
    {        
        XmlOfflineProfile defaultProfile =  DefaultProfile;
        // Without a template, no record is built and null is returned.
        if (defaultProfile == null)
        {
            eO.K();
            return null;
        }

        XmlOfflineProfile newProfile = eO.a(defaultProfile);
        newProfile.Nickname = nick;
        return newProfile;
    }

    public XmlOfflineProfile RenameCurrentProfile(string nick)
    {
        return RenameProfile(CurrentProfile, nick);
    }

    private XmlOfflineProfile RenameProfile(XmlOfflineProfile profile, string nick)
    {
        // Only the nickname changes; ReceivedAchievements and the list position stay as they were.
        profile.Nickname = nick;
        return profile;
    }

    private XmlOfflineProfile ModifyNew(string nick)
    {
        for (int i = 0; i < Config.ProfilList.Count; i++)
        {
            if (Config.ProfilList[i].IsDefaultProfile)
            {
                return RenameProfile(Config.ProfilList[i], nick);
            }
        }
        return null;
    }
}
