/*
 * Opens URLs through the WebViewPlugin. The "Open" action uses window.open via JavaScript on the
 * web player and Application.OpenURL elsewhere, and reports "close" as its result. Other actions
 * go to the base plugin manager.
 */
using e;
using System;
using UnityEngine;

public class WebViewPluginManager : PluginManager
{
	protected override string PluginName {
		get {
			return "WebViewPlugin";
		}
	}

	public void OpenUrl (string URL)
	{
		eO.A(LogCat.PLUGINS, "WebView opening url: " + URL);
		ExecuteAction ("Open", URL);
	}

	public void AppendQueryParameters(ref string URL)
	{
		// Picks the separator so the added pairs extend any existing query: "a?x=1" gains
		// "&target=..." and "a" gains "?target=...".
		if (URL.Contains ("?"))
			URL += "&";
		else
			URL += "?";

		URL += "target=" + (eO.i() == MagicPlatform.MOBILE ? "mobile" : "desktop");
		URL += "&lang=" + State.Get<UserConfigManager>().Config.Language;
		URL += "&app=" + State.Get<ApplicationArguments>().Package.ProductIdentifier;
		URL += "&platform=" + Enum.GetName(typeof(MagicBuildTarget), eO.C());
	}

	protected override string ExecuteAction (string name, out string result, params string[] args)
	{
		switch (name) {
			case "Open":
				if (eO.B() == ApplicationPlatform.WEBPLAYER)
				{
					string title = eX.C("GameTitle");
					string evalStr = "window.open('" + EscapeJavaScript(args[0]) + "', '" + EscapeJavaScript(title) + "')";
					Application.ExternalEval(evalStr);
				}
				else
					Application.OpenURL(args[0]);
				result = "close";
				return null;
		}

		return base.ExecuteAction (name, out result, args);
	}

	private static string EscapeJavaScript(string value)
	{
		if (value == null)
			return null;
		// Backslashes are doubled first so the backslashes added for quotes and line breaks are
		// not doubled again; "it's" becomes "it\'s".
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
	}

    public override void HandleInput(object e, ref bool cont)
    {
        if (e is AndroidBackEvent)
        {
            // The back event goes to the plugin and cont is set true only when usage is allowed;
            // the base handler runs either way.
            if (isUsageAllowed())
            {
                ExecuteAction("onBackPressed", new string[0]);
                cont = true;
            }
        }
        base.HandleInput(e, ref cont);
    }
}
