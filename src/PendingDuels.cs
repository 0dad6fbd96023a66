using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Encapselates all related information to a pending duel
/// Used to store the nicknames of users to duel against
/// and the duels to be played against them
/// </summary>
[XmlType("PendingDuels")]
[ObfuscatorSkipXmlType]
[ProtoContract]
public class PendingDuels
{
    /// <summary>
    /// List of Base64 encoded duels and nicknames
    /// </summary>
    [ProtoMember(1)]
    [XmlArray]
    public List<string> DuelSelection = new List<string>();

    /// <summary>
    /// Dictionary indexed by nickname of duels to be played against that nickname
    /// </summary>
    [XmlIgnore]
    private Dictionary<string, List<Duel>> PendingDuelsDict = new Dictionary<string, List<Duel>>();
    
    public PendingDuels()
    {
    }

    /// <summary>
    /// Fetches the valid duel to play and nicknames from the cashed xml.
    /// If the xml is invalid, create new duels
    /// </summary>
    public Dictionary<string, List<Duel>> GetPendingDuels()
    {
        // An empty dictionary also triggers a reload, so after every duel is removed each call
        // decodes DuelSelection again.
        if (PendingDuelsDict == null || 
            PendingDuelsDict.Count <= 0)
        {
            DeserializeDuelSelection();
        }
        return PendingDuelsDict;
    }
    
    /// <summary>
    /// Adds nickname to pending duel list and persists info to xml
    /// </summary>
    /// <param name="nick">Nickname of user to play</param>
    /// <param name="duels">List of duels to play against user</param>
    public void AddDuel(string nick, List<Duel> duels)
    {
        // An existing nickname is left unchanged; its duel list is not replaced or merged.
        if (!GetPendingDuels().ContainsKey(nick))
        {
            PendingDuelsDict.Add(nick, duels);
            SerializeDuelSelection();
        }
    }
    
    /// <summary>
    /// Removes nickname from pending duel list and persists info to xml
    /// Also used to remove duel after all has been played againt that nickname
    /// </summary>
    /// <param name="nick">Nickname of user to remove from pending duels list</param>
    public void RemoveDuel(string nick)
    {
        if (GetPendingDuels().ContainsKey(nick))
        {
            PendingDuelsDict.Remove(nick);
            SerializeDuelSelection();
        }
    }

    /// <summary>
    /// Deserialize Base64 encoded duel selection from list of strings to a dictionary indexed 
    /// by nickname and containing related duels to play.
    /// If a duel string has got corruputed, ignore whole duel
    /// </summary>
    private void DeserializeDuelSelection()
    {
        // don't load duels if list hasn't got valid entries
        if (DuelSelection != null
            && DuelSelection.Count > 0)
        {
            PendingDuelsDict = new Dictionary<string, List<Duel>>();
            
            // Iterates over a copy because corrupt entries are removed from DuelSelection inside
            // the loop.
            foreach (string encodedInfo in DuelSelection.ToList())
            {
                // base64 decode user info to get nickname and duels for that nick
                string infoString = Encoding.UTF8.GetString(Convert.FromBase64String(encodedInfo));
                
                // nick is first entry, duels are seperated by (;)
                string[] infos = infoString.Split('&');
                List<Duel> duels = new List<Duel>();
                
                // deserialize duels if corresponding xml is valid
                if (infos.Length > 1
                    && !string.IsNullOrEmpty(infos[1]))
                {
                    // Duels that fail to deserialize are left out, but the nickname is still kept
                    // with the rest.
                    string[] duelStrings = infos[1].Split(';');
                    
                    foreach (var duelString in duelStrings)
                    {
                        // strip last empty entry
                        if (string.IsNullOrEmpty(duelString))
                        {
                            continue;
                        }
                    
                        Duel duel = new Duel();
                        
                        if (duel.Deserialize(duelString))
                        {
                            duels.Add(duel);
                        }
                    }
                }
                else
                {
                    Utility.LogError("duel string is corrupt. Removing", null);
                    DuelSelection.Remove(encodedInfo);
                    continue;
                }
                    
                // A duplicate nickname among the stored entries makes Add throw.
                PendingDuelsDict.Add(infos[0], duels);
            }
        }
    }

    /// <summary>
    /// Serializes info in dictionary into a list of base64 encoded
    /// duel info strings. This is necessary to be able to store
    /// the info on PlayerPlayerPrefs which is restricted to containing
    /// certain strings.
    /// The duel info format is: Nick&duel1;duel2;...
    /// </summary>
    private void SerializeDuelSelection()
    {
        DuelSelection = new List<string>();
        
        // ident a whole duel info
        for (int i = 0; i < PendingDuelsDict.Count; i++)
        {
            StringBuilder duelInfo = new StringBuilder();
            
            // nickname is first entry before & token
            string key = PendingDuelsDict.Keys.ToList()[i];
            // A nickname that contains '&' would be split apart when the entry is read back.
            duelInfo.Append(key + "&");
            
            // look through duels to serialize
            foreach (var duel in PendingDuelsDict[key])
            {
                duelInfo.Append(duel.Serialize() + ";");
            }
            
            // remove last semicolon token seperating duels
            duelInfo.Remove(duelInfo.Length - 1, 1);
            string encodedDuelInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(duelInfo.ToString()));
            
            DuelSelection.Add(encodedDuelInfo);
        }

        // Every add or remove writes all offline profiles straight away.
        State.GetFromControlNode<OfflineProfileManager>().SaveOfflineProfilesToXml();
    }
}
