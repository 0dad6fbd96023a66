/*
 * Sends tracking pixels for a campaign named in the hosting web page's query string.
 * RequestParameters asks the page, through JavaScript, to pass location.search back to
 * SetParameters. SetParameters parses that into the shared map, and LoadablePixelCollection either
 * destroys this state when sb_src is missing or builds the Install and FirstDeposit pixels and
 * tracks the install. The Track methods return early unless usage is allowed. The once-only
 * variants record each pixel in the user config so it goes out a single time.
 */
using System;
using e;
using Magic.Game.Common.User;
using System.Collections.Generic;
using System.Text;
using App.Achievements;
using UnityEngine;

public class Pixels : State, hU
{
    /// <summary>
    /// Static, so values persist across instances, and a repeated key keeps the last value parsed.
    /// </summary>
    private static Dictionary<string, string> parameters = new Dictionary<string, string> ();
    private TrackingPixel pixelInstall;
    private TrackingPixel pixelFirstDeposit;
    /// <summary>
    /// Null until LoadablePixelCollection runs with a campaign id; keyed by pixel name.
    /// </summary>
    private Dictionary<string, TrackingPixel> pixels;

    public void TrackInstall()
    {
        if (!isPixelTrackingAllowed())
            return;

        TrackPixelOnce(pixelInstall);
    }

    public void TrackEvent(string eventKey)
    {
        if (!isPixelTrackingAllowed())
            return;

        // Unknown event keys are ignored; only "Install" and "FirstDeposit" are registered.
        if(pixels.ContainsKey(eventKey))
            TrackPixel(pixels[eventKey]);
    }

    public void TrackPurchase()
    {
        eO.a (LogCat.TRACKING, "Pixels: TrackPurchase() not supported yet", null);

    }

    public void TrackEventOnce(string eventKey)
    {
        if (!isPixelTrackingAllowed())
            return;

        if(pixels.ContainsKey(eventKey))
            TrackPixelOnce(pixels[eventKey]);        
    }

    public void TrackFirstDeposit(int deposit)
    {
        if (!isPixelTrackingAllowed())
            return;        

        // The deposit is sent as sb_v in decimal, so 250 becomes "250".
        pixelFirstDeposit.SetParameter("sb_v", deposit.ToString());
        TrackPixelOnce(pixelFirstDeposit);
    }

    public override void RequestParameters()
    {        
        base.RequestParameters();

        // The page calls SendMessage on its first Unity instance with this GameObject's name, the
        // method SetParameters and the query string as argument.
        Application.ExternalEval(
			"UnityObject2.instances[0].getUnity().SendMessage('" +
			name + "', 'SetParameters', document.location.search);");
    }

    public void SetParameters(string encodedParameters)
    {
        eO.A(LogCat.TRACKING, "Pixels setting parameters: " + encodedParameters);

        char[] splitChar1 = { '?' , '&' };
        // "?sb_src=abc&&flag&x=1" gives sb_src=abc, flag with an empty value and x=1. The empty
        // piece from "&&" is dropped, and in "a=b=c" only "b" becomes the value.
        string[] splitStrings1 = encodedParameters.Split(splitChar1,
			StringSplitOptions.RemoveEmptyEntries);

        char[] splitChar2 = { '=' };
        for (int i = 0; i < splitStrings1.Length; i++)
        {
            string[] splitStrings2 = splitStrings1[i].Split(splitChar2,
				StringSplitOptions.None);

            if (splitStrings2.Length >= 2)
            {
                parameters[WWW.UnEscapeURL(splitStrings2[0])] =
                    WWW.UnEscapeURL(splitStrings2[1]);
            }

            else if (splitStrings2.Length == 1)
            {
                parameters[WWW.UnEscapeURL(splitStrings2[0])] =
					string.Empty;
            }
        }

        LoadablePixelCollection();
    }

    private void LoadablePixelCollection()
    {        
        string campaignIdentifier = string.Empty;

        if (parameters.ContainsKey("sb_src"))
            campaignIdentifier = parameters["sb_src"];

        // An absent or empty sb_src ends tracking by destroying this state, and the pixel map
        // stays unset.
        if(string.IsNullOrEmpty(campaignIdentifier))
        {
            eO.A(LogCat.TRACKING, "Pixel sb_src not found, removing");
            Destroy();        
            return;
        }         

        eO.A(LogCat.TRACKING, "Pixel campaign Id SB_SRC = " + campaignIdentifier);

        pixelInstall = new TrackingPixel(1, "Install", campaignIdentifier);
        pixelFirstDeposit = new TrackingPixel(2, "FirstDeposit", campaignIdentifier);

        pixels = new Dictionary<string, TrackingPixel>();
        pixels.Add(pixelInstall.Name, pixelInstall);
        pixels.Add(pixelFirstDeposit.Name, pixelFirstDeposit);

        TrackInstall();
    }

    private bool isPixelTrackingAllowed()
    {
        bool allowed = State.Get<Pixels>().isUsageAllowed();
        if (!allowed)
            eO.A(LogCat.TRACKING, "Usage of Pixels not allowed, either sb_src is null or it's the wrong platform");

        return allowed;
    }

    private void TrackPixel(TrackingPixel pixel)
    {
        if (pixel == null)
            return;

        if (!base.isUsageAllowed())
            Destroy();

        pixel.Send();
    }

    private void TrackPixelOnce(TrackingPixel pixel)
    {
        if (pixel == null)
            return;

        if (!base.isUsageAllowed())
            Destroy();

        // The once-marker is per pixel name, such as "Pixels-Install". Only when TrackEventOnce
        // returns true is the config saved, before the pixel is sent.
        string name = "Pixels-" + pixel.Name;
        XmlUserConfig config = State.Get<UserConfigManager>().Config;
        if (config.TrackEventOnce(name))
        {
            State.Get<UserConfigManager>().SaveConfig();
            pixel.Send();
        }
    }
    
    public class TrackingPixel
    {
        public int PixelId;
        public string Name;
        public Dictionary<string, string> Parameters;

        public TrackingPixel(int pixelId, string pixelKey, string sb_src)
        {
            Name = pixelKey;
            PixelId = pixelId;
            Parameters = new Dictionary<string, string>();
            // Every pixel starts with sb_src set to the campaign id.
            SetParameter("sb_src", sb_src);
        }

        public string BuildQuery()
        {
            StringBuilder sbPixelString = new StringBuilder();

            // Produces strings like "&l=1&sb_src=abc&sb_v=250". Values are URL-escaped but keys
            // are not, a null value becomes empty, and parameter order follows dictionary
            // enumeration.
            sbPixelString.Append("&l="+PixelId);

            if (Parameters == null)
                return sbPixelString.ToString();

            Dictionary<string, string>.KeyCollection keys = Parameters.Keys;
            foreach (string key in keys)
            {
                string value = Parameters[key];
                sbPixelString.Append("&" + key + "=" + (value == null ? string.Empty : WWW.EscapeURL(value)));
            }

            return sbPixelString.ToString();
        }

        public void Send()
        {
            StringBuilder sbPixel = new StringBuilder("http://track.pixels.example/b?p=PIXEL_PROGRAM_ID");
            sbPixel.Append(BuildQuery());

            string URL = sbPixel.ToString();
            eO.A(LogCat.TRACKING, "sending pixel " + Name + ": " + URL);

            // Creating the WWW object starts the GET request, and the response is not read.
            new WWW(URL);
        }

        /// <summary>
        /// Sets or replaces, so a repeated key such as sb_v keeps only the latest value.
        /// </summary>
        public void SetParameter(string key, string value)
        {
            if (Parameters.ContainsKey(key))
            {
                Parameters[key] = value;
            }
            else
            {
                Parameters.Add(key, value);
            }
        }
    }
}
