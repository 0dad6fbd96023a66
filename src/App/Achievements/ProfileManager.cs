/*
 * Manages the list of player profiles and the index of the selected one, alongside a lazily
 * created AchievementContext whose progress object caches the current profile. SelectProfile,
 * RemoveProfile and UpdateCurrentCredentials hand a ProfileChangeArgs to ControlNode.A.
 * HandleEvent answers that type by refreshing the achievement context. Login and credential
 * changes keep OfflineProfileManager's per-nickname record in step with the player's nickname.
 */
using System;
using System.Collections.Generic;
using e;
using App.Achievements;
using Magic.Game.Common.Profile;
using UnityEngine;

namespace App.Achievements
{   
    public class AchievementContext
    {
        private static AchievementContext instance;

        private AchievementProgress progress;

        public AchievementContext ()
        {
            this.Progress = new AchievementProgress ();
        }

        public AchievementProgress Progress
        {
            get { return this.progress; }
            private set { this.progress = value; }
        }

        public virtual void Refresh ()
        {
            this.Progress.ReloadProfile ();
        }

        public static AchievementContext GetInstance ()
        {
            if (AchievementContext.instance == null) {
                AchievementContext.instance = AchievementContext.CreateInstance ();
            }
            return AchievementContext.instance;
        }

        private static AchievementContext CreateInstance ()
        {
            System.Type type = typeof(AchievementContext);
            // The concrete type is whatever eO.A picks from all types in this class's assembly.
            // Activator.CreateInstance then needs that type to have a public parameterless
            // constructor and to be castable to AchievementContext.
            System.Type type2 = eO.A (type, type.Assembly.GetTypes (), true);
            return (AchievementContext)Activator.CreateInstance (type2);
        }
    }   
}

public class ProfileManager : GameConfigManager<XmlProfiles>
{
    public XmlProfile CurrentProfile
    {
        get
        {            
            // The getter repairs state as it reads. A missing list is created, and an out-of-range
            // index is clamped and written back: with 3 profiles, an index of 5 becomes 2 and -1
            // becomes 0. With no profiles at all, a default one is added and selected.
            if (Config.ProfilList == null)
                Config.ProfilList = new List<XmlProfile>();

            if (Config.ProfilList.Count > 0)
            {
                Config.CurrentProfile = Mathf.Clamp(Config.CurrentProfile, 0, Config.ProfilList.Count - 1);
                return Config.ProfilList[Config.CurrentProfile];
            }
            return CreateDefaultProfile();
        }
    }

    public virtual XmlProfile CreateDefaultProfile()
    {
        XmlProfile newProfile = eO.a(DefaultProfile);        
        Config.ProfilList.Add(newProfile);
        Config.CurrentProfile = 0;
        return newProfile;
    }

    public XmlProfile FindByNickname(string nickname)
    {
        for(int i=0;i<Config.ProfilList.Count;i++)
        {
            // Uses a case-insensitive invariant-culture match and returns the first hit.
            // SelectProfile and Login compare nicknames with ==, which is case-sensitive.
            if(Config.ProfilList[i].Player.Nickname.Equals(nickname, StringComparison.InvariantCultureIgnoreCase))
            {
                return Config.ProfilList[i];
            }
        }
        return null;
    }

    public bool SelectProfile(XmlProfile profile)
    {        
        for(int i=0;i<Config.ProfilList.Count;i++)
        {
            if (Config.ProfilList[i].Player.Nickname == profile.Player.Nickname)
            {
                Config.CurrentProfile = i;
                // Only a successful selection passes a Switched change on; no match leaves the
                // index untouched.
                ControlNode.A(new ProfileChangeArgs() { Switched = true }, true);
                return true;
            }             
        }
        return false;
    }    

    public virtual XmlProfile Login(string nickname, string pass)
    {        
        XmlProfile newProfile = null;
        int i;
        for (i = 0; i < Config.ProfilList.Count; i++)
        {
            if (Config.ProfilList[i].Player.Nickname == nickname)
            {
                Config.CurrentProfile = i;
                newProfile = Config.ProfilList[Config.CurrentProfile];                
                newProfile.Player.Password = pass;
                break;
            }
        }

        if (newProfile == null)
        {            
            newProfile = eO.a(DefaultProfile);
            // A new Player object replaces the one in the default copy, so fields other than
            // nickname and password take XmlPlayer's initial values.
            newProfile.Player = new XmlPlayer()
            {
                Nickname = nickname,
                Password = pass
            };            

            Config.ProfilList.Add(newProfile);
            Config.CurrentProfile = Config.ProfilList.Count - 1;
            // Each default profile removed before the appended entry decrements the index, so the
            // index keeps pointing at the new profile and the read-back returns it.
            RemoveDefaultProfiles ();
            newProfile = Config.ProfilList[Config.CurrentProfile];
        }

        State.Get<OfflineProfileManager>().GetOrCreateProfile(nickname);
        return newProfile;        
    }

    public override void HandleEvent(object e, ref bool cont)
    {
        base.HandleEvent(e, ref cont);
        // Refreshing here swaps the achievement progress object's cached profile for the newly
        // current one before ProfileChangedMessage is passed on.
        if (e is ProfileChangeArgs)
        {
            AchievementContext.GetInstance().Refresh();
            ControlNode.A(new ProfileChangedMessage(), true);
        }
    }

    public XmlProfile DefaultProfile
    {
        get
        {
            if (Config == null)
            {
                eO.K();
                return null;
            }
            return Config.DefaultProfile;
        }
    }

    public bool SelectBySocialId(string socialId)
    {
        if (string.IsNullOrEmpty(socialId))          
            return false;

        for (int i = 0; i < Config.ProfilList.Count; i++)
        {
            if(Config.ProfilList[i].Player.SocialId == socialId)
            {
                Config.CurrentProfile = i;
                return true;
            }            
        }
        return false;
    }

    public XmlProfile NextProfile()
    {
        // Wraps forward, so 3 profiles at index 2 go to 0. An empty list makes the modulo throw
        // DivideByZeroException.
        Config.CurrentProfile = (Config.CurrentProfile = Config.CurrentProfile + 1) % Config.ProfilList.Count;        
        return CurrentProfile;
    }
    
    public XmlProfile PreviousProfile()
    {
        // Adding the count before the modulo keeps the result non-negative, since C# % keeps the
        // dividend's sign. With 3 profiles, index 0 goes to (0-1+3)%3 = 2 instead of -1.
        Config.CurrentProfile = (Config.CurrentProfile = Config.CurrentProfile - 1 + Config.ProfilList.Count) % Config.ProfilList.Count;        
        return CurrentProfile;
    }
    
    public bool HasNonDefaultProfile()
    {
        return Config != null && Config.ProfilList != null && Config.ProfilList.Count > 0 && Config.ProfilList.Find((profile) => !profile.IsDefaultProfile) != null;
    }
    
    public void RemoveCurrentProfile()
    {
        RemoveProfile(CurrentProfile);
    }
    
    public void RemoveProfile(XmlProfile profile)
    {
        if (profile == null)
            return;

        int index = Config.ProfilList.IndexOf(profile);
        Config.ProfilList.Remove(profile);
        // Keeps the same profile selected when an earlier one is removed. With [A,B,C] at index 2,
        // removing A leaves index 1, still C. Removing the selected C leaves 2, which the modulo
        // wraps to 0.
        if (index >= 0 && index < Config.CurrentProfile)
            Config.CurrentProfile--;

        if (Config.ProfilList.Count > 0)
            Config.CurrentProfile = Config.CurrentProfile % Config.ProfilList.Count;

        // Sent even when the profile was not in the list and nothing was removed.
        ControlNode.A(new ProfileChangeArgs() { Removed = true }, true);
    }
    
    public virtual XmlProfile UpdateCurrentCredentials(string nick, string pass)
    {
        // The offline rename must come first. OfflineProfileManager.CurrentProfile finds its
        // record by the player's current nickname, so changing the nickname first would make that
        // lookup miss and fall through to GetOrCreateProfile.
        State.Get<OfflineProfileManager>().RenameCurrentProfile(nick);
        XmlProfile current = Config.ProfilList[Config.CurrentProfile];
        current.Player.Nickname = nick;
        current.Player.Password = pass;
        ControlNode.A(new ProfileChangeArgs() { Renamed = true }, true);
        return current;
    }

    private void RemoveDefaultProfiles ()
    {
        for (int i=0;i<Config.ProfilList.Count;i++)
        {            
            if (Config.ProfilList[i].IsDefaultProfile)
            {
                Config.ProfilList.RemoveAt (i);
                if (i < Config.CurrentProfile)
                    Config.CurrentProfile--;
                // Stepping back after RemoveAt stops the element that moved into slot i from being
                // skipped. The index decrement keeps the same profile selected when one before it
                // is removed.
                i--;
            }
        }
    }

    public class ProfileChangedMessage
    {
        public ProfileChangedMessage()
        {
        }
    }

    public class ProfileChangeArgs
    {
	    public bool LoginSuccessful;

	    public bool WasRegister;

	    public bool Removed;

	    public bool Renamed;

	    public bool Switched;

        public override string ToString()
        {
		    return "LoginSuccessful: " + LoginSuccessful + " WasRegister: " + WasRegister + " Removed: " + Removed + " Renamed: " + Renamed + " Switched: " + Switched;
        }
    }
}
