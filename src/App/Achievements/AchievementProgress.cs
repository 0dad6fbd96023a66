/*
 * Reads and writes achievement progress counters in the current profile's AchProgress store. Keys
 * are either the achievement id as a decimal string or the id, an underscore and a sub-key. The
 * constructor caches the current profile from ProfileManager, so after a profile switch
 * ReloadProfile must run before this object sees the new profile. Writes return the value read
 * back from the store. LogProgress dumps the merged view followed by the local and synced entry
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using e;
using Magic.Game.Common.Profile;
using Magic.Framework;

namespace App.Achievements
{
    public class AchievementProgress
    {
        /// <summary>
        /// The other methods spell this same separator as a literal "_" when they build or split
        /// keys.
        /// </summary>
        public const string KeySeparator = "_";

        /// <summary>
        /// Cached reference that stays stale after a profile switch until LoadCurrentProfile runs
        /// again.
        /// </summary>
        private XmlProfile profile;

        public AchievementProgress()
        {
            this.LoadCurrentProfile();
        }

        /// <summary>
        /// Stores the value under the bare id key, so id 12 becomes "12". It returns what Get reads
        /// back after the Set, not the argument itself.
        /// </summary>
        public int AddProgress(int id, int value)
        {
            this.profile.AchProgress.Set(string.Empty + id, value);
            int newValue = this.profile.AchProgress.Get(string.Empty + id);
            eO.A(LogCat.ACHIEVEMENTS, "Adding progress for " + id + " with value = " + value + ", newValue = " + newValue);
            return newValue;
        }

        /// <summary>
        /// Builds a composite key, such as "12_wins" for id 12 and entry key "wins", stores the
        /// entry value there and returns the value read back.
        /// </summary>
        public int AddProgressEntry(int id, KeyValuePair<string, int> entry)
        {
            string text = string.Concat(new object[]
		    {
			    id,
			    "_",
			    entry.Key
		    });
            this.profile.AchProgress.Set(text, entry.Value);
            int newValue = this.profile.AchProgress.Get(text);
            eO.A(LogCat.ACHIEVEMENTS, string.Concat(new object[]
		    {
			    "Adding progress for ",
			    text,
			    " with value = ",
			    entry.Value,
			    ", newValue = ",
			    newValue
		    }));
            return newValue;
        }

        public int GetEntryProgress(int id, string extraKey)
        {
            string text = id + "_" + extraKey;
            return this.profile.AchProgress.Get(text);
        }

        public int GetProgressByKey(string key)
        {
            return this.profile.AchProgress.Get(key);
        }

        public int GetProgressById(int id)
        {
            return this.profile.AchProgress.Get(string.Empty + id);
        }

        /// <summary>
        /// The prefix lookup alone would also return keys of other ids that share the leading
        /// digits. The filter keeps only the exact id or the id plus separator: for id 12 it keeps
        /// "12" and "12_wins" but drops "123" and "123_x".
        /// </summary>
        public List<string> GetKeysForId(int id)
        {
            string idKey = string.Empty + id;
            return this.profile.AchProgress.GetKeysThatStartsWith(idKey).FindAll(key => key == idKey || key.StartsWith(idKey + KeySeparator, StringComparison.Ordinal));
        }

        public void LogProgress()
        {
            XmlDictionary<int> mergee = this.profile.AchProgress.GetMerged();
            foreach (string text in mergee.Dictionary.Keys)
            {
                int achievementId;
                // Takes the achievement id from the text before the first underscore, so every
                // merged key must start with a decimal id or Convert.ToInt32 throws.
                int separatorIndex = text.IndexOf("_");
                if (separatorIndex >= 0)
                {
                    string idText = text.Substring(0, separatorIndex);
                    achievementId = Convert.ToInt32(idText);
                }
                else {
                    achievementId = Convert.ToInt32(text);
                }

                XmlAppTriggeredAchievement ach = E.EO.B<XmlAppSectionAchievements>().GetTriggered(achievementId);
                // Keys whose id has no triggered achievement entry are left out of the dump.
                if (ach == null) {
                    continue;
                }

                string nameIfTheresAny = ach.Name;
                if (string.IsNullOrEmpty(nameIfTheresAny)) {
                    nameIfTheresAny = achievementId.ToString ();
                }

                eO.A(LogCat.ACHIEVEMENTS, nameIfTheresAny + ": key=" + text + " value=" + mergee.Dictionary[text]);
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("--- LOCAL ---\n");
            foreach(string key in this.profile.AchProgress.EntriesLocal.Dictionary.Keys){
                stringBuilder.Append("Key = " + key + " Value = " + this.profile.AchProgress.EntriesLocal.Dictionary[key] + "\n");
            }

            stringBuilder.Append("--- SYNCED ---\n");
            foreach (string key in this.profile.AchProgress.EntriesSynced.Dictionary.Keys)
            {
                stringBuilder.Append("Key = " + key + " Value = " + this.profile.AchProgress.EntriesSynced.Dictionary[key] + "\n");
            }

            eO.A(stringBuilder);
        }

        public void ReloadProfile()
        {
            this.LoadCurrentProfile();
        }

        /// <summary>
        /// With no key, zeroes every key of the id as found by GetKeysForId. Otherwise it zeroes
        /// the key exactly as given, so a sub-key must be passed in full form such as "12_wins".
        /// </summary>
        public void ResetProgress(int id, string key = null)
        {            
            if (string.IsNullOrEmpty(key))
            {                
                eO.A(LogCat.ACHIEVEMENTS, "setting complete progress to zero for: " + id);
                foreach (string progressKey in this.GetKeysForId(id))
                {
                    this.profile.AchProgress.SetZero(progressKey);
                }
            }
            else
            {
                eO.A(LogCat.ACHIEVEMENTS, "set progress to zero for: " + id + " and key: " + key);
                this.profile.AchProgress.SetZero(key);
            }
        }

        public void ClearProgress()
        {          
            this.profile.AchProgress.Clear();
            // Clearing is persisted at once through ProfileManager.SaveConfig.
            State.Get<ProfileManager>().SaveConfig();
        }

        private void LoadCurrentProfile()
        {            
            // ProfileManager.CurrentProfile may create and add a default profile when none exists.
            this.profile = State.Get<ProfileManager>().CurrentProfile;            
        }      
    }
}
