/*
 * Downloads an RSS feed with Unity's WWW and turns its first items into title/link pairs. Load
 * starts the request and records the start time. UpdateOrdered polls the request each frame: it
 * parses the response and fires OnNewsLoaded on success, logs the error otherwise, and disables
 * the state when the request finishes or when TIMEOUT_S seconds of real time pass. Parse falls
 * back to a one-item document built from localized strings when the response does not start with
 * the expected RSS header.
 */
using System;
using System.Collections.Generic;
using DebugTools;
using UnityEngine;
using Object = System.Object;


// Loads the latest news items from the news RSS feed.
public class StateGameMenuLoadingNews : State
{
    public delegate void OnNewsLoadedDelegate();

    public OnNewsLoadedDelegate OnNewsLoaded = null;

    /// <summary>
    /// Upper bound on how many feed items are examined, not on how many are kept.
    /// </summary>
    public static int MAX_NEWS_COUNT = 10;

    /// <summary>
    /// Seconds of real time after Load before polling gives up.
    /// </summary>
    public static float TIMEOUT_S = 10.0f;

    private float mStartTime;
    private WWW mWWW;
    private List<NewsItem> mNewsItems;

    public List<NewsItem> NewsItems
    {
        get { return mNewsItems; }
        private set { mNewsItems = value; }
    }

    public class NewsItem
    {
        public string Title;
        public string Link;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Nothing happens until Load has created a request.
        if (mWWW != null)
        {
            if (mWWW.isDone)
            {
                // OnNewsLoaded fires only on success; on an error or a timeout it is never called,
                // and NewsItems keeps its previous value.
                if (mWWW.error == null)
                {
                    LOG.Info(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): loading finished");

                    Parse();
                    if (OnNewsLoaded != null)
                    {
                        OnNewsLoaded();
                    }
                }
                else
                {
                    LOG.Info(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): an error occurred (" + mWWW.error + ")");
                }

                Disable();
            }
            else if (LOG.GetRealTime() > mStartTime + TIMEOUT_S)
            {
                LOG.Info(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): timed out");

                Disable();
            }
        }
    }

    public void Load(string url)
    {
        mWWW = new WWW(url);
        mStartTime = LOG.GetRealTime();

        LOG.Info(LogCat.STATE, "StateGameMenuLoadingNews.Load(" + url + ")");
    }

    public void Parse()
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        // External resolution is switched off so the feed cannot pull in external entities or
        // DTDs.
        doc.XmlResolver = null;

        // A fresh list each parse; if LoadXml throws, the list stays empty.
        NewsItems = new List<NewsItem>();

        try
        {
            String text = mWWW.text;

            // The header check ignores case; anything else is replaced by a single item carrying
            // the localized error title and the website link.
            if (!text.StartsWith("<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\">", true, null))
            {
                text =
                    "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel><item><title>" +
                    InternationalManager.GetString("StateMenuMain.NewsContentError") + "</title><link>" +
                    InternationalManager.GetString("WebsiteUrl") + "</link></item></channel></rss>";
            }

            doc.LoadXml(text);

            System.Xml.XmlNodeList list = doc.GetElementsByTagName("item");

            // Example: with 15 items where one of the first 10 lacks a link, 9 items are kept,
            // because items after the tenth are never examined.
            for (int i = 0; i < Math.Min(MAX_NEWS_COUNT, list.Count); ++i)
            {
                System.Xml.XmlNode node = list[i];

                NewsItem item = new NewsItem();
                item.Title = string.Empty;
                item.Link = string.Empty;

                System.Xml.XmlNode titleNode = node.SelectSingleNode("title");
                // Items missing a title or link are logged and skipped instead of being added
                // half-filled.
                if (titleNode == null) {
                    LOG.Error(LogCat.STATE, "StateGameMenuLoadNews: no title node in entry " + i);
                    continue;
                }

                item.Title = titleNode.InnerText;

                System.Xml.XmlNode linkNode = node.SelectSingleNode("link");
                if (linkNode == null) {
                    LOG.Error(LogCat.STATE, "StateGameMenuLoadNews: no link node in entry " + i);
                    continue;
                }

                item.Link = linkNode.InnerText;

                NewsItems.Add(item);
            }
        }
        catch (System.Xml.XmlException ex)
        {
            LOG.Error(LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + ex.Message + ")", ex);
        }
    }
}
