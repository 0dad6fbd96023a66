/*
 * Game state that picks an ad replacement from the edition's AdOverrides and hands its original
 * and override paths to AdManager. The country comes from saved prefs or from a pushed
 * StateGetCountry. Until the country is known, the player's profile location is used instead. A
 * later country result or profile event runs the check again.
 */
using System;

public class StateCheckAdOverride : State
{
	private const string cKeyCountry = "c";

	private XmlAppAdOverride[] adOverrides;

	private string country;

	private bool overrideAd;

	/// <summary>
	/// When true, the country is read from and written to prefs under key "c".
	/// </summary>
	public bool SaveCountry = true;

	public override void Event(ControlNode node)
	{
		base.Event(node);
		if (node is StateGetCountry)
		{
			StateGetCountry stateGetCountry = node as StateGetCountry;
			// "--" is rejected the same way as an empty country.
			if (!string.IsNullOrEmpty(stateGetCountry.Country)
			 	&& stateGetCountry.Country != "--")
			{
				this.country = stateGetCountry.Country;
				if (this.SaveCountry)
				{
					XmlPrefs xmlPrefs = new XmlPrefs();
					xmlPrefs.Put("c", this.country);
				}
				this.CheckOverride();
			}
		}
	}

	public override void ReachState()
	{
		base.ReachState();
		XmlAppEdition edition = State.AppDataFor<GameArgumentsBase>(new string[0]).Edition;
		if (edition == null
			|| edition.AdOverrides == null
			|| edition.AdOverrides.Length <= 0)
		{
			Finish();
			return;
		}
		this.adOverrides = edition.AdOverrides;
		if (this.SaveCountry)
		{
			XmlPrefs xmlPrefs = new XmlPrefs();
			this.country = xmlPrefs.Get("c");
		}
		if (string.IsNullOrEmpty(this.country))
		{
			PushNoAgreement(State.AppManager<StateGetCountry>());
		}
		// overrideAd is set only after adOverrides is filled, so a CheckOverride from Event or
		// OnEvent before this point returns without touching the array.
		this.overrideAd = true;
		this.CheckOverride();
	}

	public override void OnEvent(object parameter, ref bool returnGuard)
	{
		if (parameter is ProfileManager.Event
			&& string.IsNullOrEmpty(this.country))
		{
			this.CheckOverride();
		}
	}

	public void CheckOverride()
	{
		if (!this.overrideAd)
		{
			return;
		}
		// A result of -1 clears any override by passing nulls.
		int num = this.Validate();
		if (num >= 0)
		{
			AdManager.SetupOverrides(this.adOverrides[num].PathOriginal, this.adOverrides[num].PathOverride);
		}
		else
		{
			LogHandler.Log(LogCat.DIGA, "Ad Override: no");
			AdManager.SetupOverrides(null, null);
		}
	}

	/// <summary>
	/// The first match wins. With a known country, entries are matched on CountryFromIp ignoring
	/// case, and the match is handed to AdManager here, then again by CheckOverride. Without a
	/// country, the profile's Player.Location is compared to LocationId. Returns the index, or -1
	/// when nothing matches.
	/// </summary>
	private int Validate()
	{
		if (!string.IsNullOrEmpty(this.country))
		{
			for (int i = 0; i < this.adOverrides.Length; i++)
			{
				if (this.country.Equals(this.adOverrides[i].CountryFromIp, StringComparison.CurrentCultureIgnoreCase))
				{
					LogHandler.Log(LogCat.DIGA, "Ad Override: 1");
					AdManager.SetupOverrides(this.adOverrides[i].PathOriginal, this.adOverrides[i].PathOverride);
					return i;
				}
			}
		}
		else
		{
			int location = State.AppManager<ProfileManager>().CurrentProfile.Player.Location;
			for (int i = 0; i < this.adOverrides.Length; i++)
			{
				if (location == this.adOverrides[i].LocationId)
				{
					LogHandler.Log(LogCat.DIGA, "Ad Override: 2");
					return i;
				}
			}
		}
		return -1;
	}
}
