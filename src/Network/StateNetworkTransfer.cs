using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sends its queued messages to the game server of the config one after another, fills their
/// results, then closes, so its parent hears of it. While sending it shows a text.
/// </summary>
public class StateNetworkTransfer : State
{
    private List<MessageWrapper> queue = new List<MessageWrapper>();

    private List<MessageWrapper> sent = new List<MessageWrapper>();

    /// <summary>The messages of the transfer being started, sent from the next update on.</summary>
    private List<MessageWrapper> starting;

    /// <summary>Shown while sending instead of the default text; cleared after each transfer.</summary>
    public string CustomSendingText;

    /// <summary>Errors of the next transfer are only logged as debug output.</summary>
    public bool SilentError;

    /// <summary>A silent transfer shows nothing while sending, and its errors stay silent too.</summary>
    private bool silent;

    public bool HadError { get; private set; }

    public void Enqueue(MessageWrapper message)
    {
        queue.Add(message);
    }

    public void Enqueue(List<MessageWrapper> messages)
    {
        queue.AddRange(messages);
    }

    /// <summary>Makes this message the only one of the next transfer.</summary>
    public void SetRequest(MessageWrapper request)
    {
        queue.Clear();
        Enqueue(request);
    }

    public void SetSilentRequest(MessageWrapper request)
    {
        SetRequest(request);
        silent = true;
    }

    /// <summary>The first message of type T of the last transfer.</summary>
    public T GetResult<T>() where T : MessageWrapper
    {
        return sent.OfType<T>().FirstOrDefault();
    }

    public T GetRequest<T>() where T : MessageWrapper
    {
        return GetResult<T>();
    }

    public List<T> ParseResult<T>() where T : MessageWrapper
    {
        return sent.OfType<T>().ToList();
    }

    /// <summary>The errors of the last transfer, one line per failed message.</summary>
    public string ToDetailedResultString()
    {
        return string.Join("\n", sent.Where(m => m.IsRequestInvalid).Select(m => m.Name + ": " + m.Error));
    }

    public override void ReachState()
    {
        base.ReachState();
        StopAllCoroutines();
        starting = queue;
        queue = new List<MessageWrapper>();
        StartCoroutine(Send());
    }

    /// <summary>The first address of the package's game server.</summary>
    private static string ServerUrl()
    {
        XmlAppServer server = Get<GameArgumentsBase>().Package.Servers.First(s => s.Type == ServerType.GAME);
        return server.UrlList.Split(',')[0].Trim();
    }

    private IEnumerator Send()
    {
        // The last transfer's results stay readable until then, so a parent that shows this state
        // again while it reads them (as in its OnChildClose) still reads them all.
        yield return null;
        sent = starting;
        HadError = false;
        string url = ServerUrl();
        foreach (MessageWrapper message in sent)
        {
            WWW www = new WWW(url, message.ToForm());
            yield return www;
            if (www.error != null)
            {
                message.Fail(www.error, true);
            }
            else
            {
                message.ReadReply(www.text);
            }
            if (message.IsRequestInvalid)
            {
                HadError = true;
                if (SilentError || silent)
                {
                    Log.Debug(LogCat.STATE, message.Name + " failed: " + message.Error);
                }
                else
                {
                    Log.Error(LogCat.STATE, message.Name + " failed: " + message.Error);
                }
            }
        }
        CustomSendingText = null;
        silent = false;
        SilentError = false;
        Finish();
    }

    public override void ag()
    {
        base.ag();
        if (!silent)
        {
            GUI.Label(new Rect(0f, 0f, Screen.width, Screen.height), CustomSendingText ?? Loca.Get("StateNetworkTransfer.Sending"));
        }
    }
}
