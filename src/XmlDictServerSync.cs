using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Progress values kept locally and synchronised with the server. EntriesSynced holds the values
/// last known to the server, EntriesLocal what changed here since; a key's value merges the two by
/// the key's policy (that of its own id, else that of the id before its first "_").
/// </summary>
[ProtoContract]
public partial class XmlDictServerSync
{
    /// <summary>How a local value and the server's are merged; Undefined when no policy is set.</summary>
    public enum MergePolicy
    {
        /// <summary>No policy: merges as Replace.</summary>
        Undefined,
        /// <summary>The larger of the server's value and the local one.</summary>
        Max,
        /// <summary>The server's value plus what was added here since.</summary>
        Add,
        /// <summary>The local value once one is set, else the server's.</summary>
        Replace,
    }

    [XmlAttribute]
    [ProtoMember(1)]
    public string Id;

    [XmlAttribute]
    [ProtoMember(2)]
    public string Nickname;

    [ProtoMember(3)]
    public XmlDictionary<int> EntriesLocal = new XmlDictionary<int>();

    [ProtoMember(4)]
    public XmlDictionary<int> EntriesSynced = new XmlDictionary<int>();

    private Dictionary<string, MergePolicy> policies = new Dictionary<string, MergePolicy>();

    public XmlDictServerSync()
    {
    }

    public XmlDictServerSync(string id, string nickname, Dictionary<string, MergePolicy> policies)
    {
        Id = id;
        Nickname = nickname;
        SetPolicies(policies);
    }

    public bool HasLocalChanges
    {
        get { return EntriesLocal.Dictionary.Count > 0; }
    }

    public void SetPolicies(Dictionary<string, MergePolicy> policies)
    {
        this.policies = policies ?? new Dictionary<string, MergePolicy>();
    }

    private MergePolicy PolicyOf(string key)
    {
        MergePolicy policy;
        int separator = key.IndexOf('_');
        if (policies.TryGetValue(key, out policy) || (separator > 0 && policies.TryGetValue(key.Substring(0, separator), out policy)))
        {
            return policy;
        }
        return MergePolicy.Undefined;
    }

    /// <summary>Adds (Add), raises (Max) or sets (otherwise) the local value.</summary>
    public void Set(string key, int value)
    {
        int local;
        bool has = EntriesLocal.TryGetValue(key, out local);
        switch (PolicyOf(key))
        {
            case MergePolicy.Add:
                value += local;
                break;
            case MergePolicy.Max:
                value = has ? Math.Max(local, value) : value;
                break;
        }
        EntriesLocal[key] = value;
    }

    /// <summary>The merged value, 0 when the key is unknown.</summary>
    public int Get(string key)
    {
        int synced, local;
        EntriesSynced.TryGetValue(key, out synced);
        if (!EntriesLocal.TryGetValue(key, out local))
        {
            return synced;
        }
        switch (PolicyOf(key))
        {
            case MergePolicy.Add:
                return synced + local;
            case MergePolicy.Max:
                return Math.Max(synced, local);
            default:
                return local;
        }
    }

    /// <summary>Sets the merged value of the key to 0, to be sent as a local change.</summary>
    public void SetZero(string key)
    {
        EntriesSynced[key] = 0;
        EntriesLocal[key] = 0;
    }

    public List<string> GetKeysThatStartsWith(string prefix)
    {
        return EntriesSynced.Dictionary.Keys.Union(EntriesLocal.Dictionary.Keys).Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList();
    }

    public XmlDictionary<int> GetMerged()
    {
        XmlDictionary<int> merged = new XmlDictionary<int>();
        foreach (string key in GetKeysThatStartsWith(string.Empty))
        {
            merged[key] = Get(key);
        }
        return merged;
    }

    public void Clear()
    {
        EntriesLocal.Dictionary.Clear();
        EntriesSynced.Dictionary.Clear();
    }

    /// <summary>The merged values were sent: they are now the server's.</summary>
    public void OnSendSuccess()
    {
        EntriesSynced = GetMerged();
        EntriesLocal.Dictionary.Clear();
    }

    public void OnRenamed(string nick)
    {
        Nickname = nick;
    }

    /// <summary>The server's values replace the synced ones; local changes stay on top of them.</summary>
    public void SetFromServer(XmlDictionary<int> values)
    {
        EntriesSynced = values;
    }
}
