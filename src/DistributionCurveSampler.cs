/*
 * Sends stats requests one after another to a fixed data-sink address, using the URL as key.
 * Callers queue a URL built by a delegate. DispatchQueueItem runs on each request and on every
 * Update and looks only at the first entry. It starts a WWW for that entry, waits until the
 * request is done, and then removes the entry on success or resets it so the request is sent again
 * on error. Only kiosk mode or the editor keep an instance, so elsewhere requests are dropped.
 */
using System.Collections.Generic;
using System.Linq; 
using UnityEngine;

// Queues distribution curve stats requests and sends them one at a time
[ObfuscatorSkipMonoBehaviourAttribute]
public class DistributionCurveSampler : MonoBehaviour
{
    private static DistributionCurveSampler singleton;
    private const string baseUrl = "http://203.0.113.10/datasink/DistributionCurve?cmd=sendDistanceData";

    public static DistributionCurveSampler Singleton
    {
        get { return singleton; }
        private set { singleton = value; }
    }

    private Dictionary<string, WWW> queue = new Dictionary<string, WWW>();

    public delegate string urlBuilder();

    public void Awake()
    {
        if (Magic_Application.BsKioskMode || Application.isEditor)
        {
            // The whole root is kept across scene loads so pending requests survive them.
            DontDestroyOnLoad(transform.root);
            Singleton = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void RequestDistribuationCurveSample(urlBuilder urlBuilder)
    {
        if (Singleton != null && urlBuilder != null)
        {
            // The URL is the key, so the same URL queued while it is still pending is sent once.
            Singleton.queue.TryAdd(baseUrl + urlBuilder(), null);
            Singleton.DispatchQueueItem();
        }
    }

    public void Update()
    {
        DispatchQueueItem();
    }

    private void DispatchQueueItem() 
    {
        // With one entry examined per call, at most one request is in flight at a time.
        if (queue.Count > 0)
        {
            var item = queue.First();

            if (item.Value == null)
            {
                Log.Debug(LogCat.DIGA, "Sending stats: " + item.Key);
                queue[item.Key] = new WWW(item.Key);
            }
            else if (item.Value.isDone)
            {
                if (!string.IsNullOrEmpty(item.Value.error))
                {
                    // Resetting the entry to null makes a later dispatch start the same request
                    // again.
                    queue[item.Key] = null;
                    Log.Error(LogCat.DIGA, "Error sending stats: " + item.Key + "\n" + item.Value.error);
                }
                else
                {
                    Log.Debug(LogCat.DIGA, "Stats sent: " + item.Key);
                    queue.Remove(item.Key);
                }
            }
        }
    }
}
