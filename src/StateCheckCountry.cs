/*
 * Gate state that goes on only once the player's country is known and accepted. It shows a
 * non-blocking network message and tries the country saved in prefs. Otherwise it pushes
 * StateGetCountry, whose result arrives through Event. Errors and a rejected country turn the
 * message into a dialog: its back action exits the game, and its retry pushes a fresh
 * StateCheckCountry. On success the state replaces itself with NextState when set, or finishes.
 */
using System;
using UnityEngine;

public class StateCheckCountry : State
{
	private const string cKeyCountry = "c";

	public string Country;

	public State NextState;

	/// <summary>
	/// Set once a connection error has been shown; from then on the back action exits the game.
	/// </summary>
	private bool hasNoBatchRequest;

	private bool dialogNoCountry;

	private StateNetworkMessage stateMessage;

	public override void Event(ControlNode node)
	{
		base.Event(node);
		StateGetCountry stateGetCountry = node as StateGetCountry;
		if (stateGetCountry != null)
		{
			if (stateGetCountry.HadConnectionError)
			{
				this.ShowConnectionError();
				return;
			}
			if (stateGetCountry.HadError)
			{
				string info = stateGetCountry.FinishedBatchRequest.ToDetailedResultString();
				this.ShowErrorString(info);
				return;
			}
			this.Finished(stateGetCountry.Country);
		}
	}

	public override void ReachState()
	{
		base.ReachState();
		this.stateMessage = base.PushNonBlocking<StateNetworkMessage>();
		// OK and Cancel share one handler, so both act like the back key.
		this.stateMessage.OnButtonOkClick = (this.stateMessage.OnButtonCancelClick = new Action(this.OnBackKeyDo));
		this.stateMessage.OnButtonRetryClick = new Action(this.EtnyConnect);
		this.stateMessage.ShowText(LanguageManager.Get("StateCheckCountry.Text"));
		this.stateMessage.ShowButtons(true, true, false);
		XmlPrefs xmlPrefs = new XmlPrefs();
		this.Country = xmlPrefs.Get("c");
		// A saved country that is not accepted falls through to a fresh lookup.
		if (!string.IsNullOrEmpty(this.Country))
		{
			State.AppManager<DlcManager>().AddUsedResourseLocation(this.Country);
			if (this.IsCountryAcceptable())
			{
				this.Finish();
				return;
			}
		}
		base.PushNonBlocking<StateGetCountry>();
	}

	/// <summary>
	/// Skip button, drawn only when the config enables it. It is centred across the top, half the
	/// scaled screen width wide and a tenth of the screen height tall.
	/// </summary>
	public override void Draw()
	{
		if (!Singleton<ConfigManagerGame>.Instance.Config.IsSkipButtonEnabled)
		{
			return;
		}
		if (GUI.Button(new Rect(RootNode.ScreenWidthScaled * 0.25f, 0f, RootNode.ScreenWidthScaled * 0.5f, (float)Screen.height * 0.1f), "Skip"))
		{
			this.Finish();
		}
	}

	/// <summary>
	/// Saves and registers the country even when it is rejected, so the next ReachState reads it
	/// from prefs.
	/// </summary>
	public void Finished(string country)
	{
		this.Country = country;
		State.AppManager<DlcManager>().AddUsedResourseLocation(this.Country);
		XmlPrefs xmlPrefs = new XmlPrefs();
		xmlPrefs.Put("c", country);
		if (this.IsCountryAcceptable())
		{
			this.Finish();
		}
		else
		{
			this.dialogNoCountry = true;
			this.stateMessage.ShowText(LanguageManager.Get("StateCheckCountry.NotAllowed"));
			// The middle ShowButtons flag is off on the iPhone target.
			this.stateMessage.ShowButtons(
				false,
				Singleton<ConfigManagerGame>.Instance.Config.Platform.TargetFlag != MagicBuildTarget.iPhone,
				true);
		}
	}

	/// <summary>
	/// While the lookup is still running, the first back press shows the connection error and sets
	/// hasNoBatchRequest, so a second press exits the game.
	/// </summary>
	private void OnBackKeyDo()
	{
		if (this.hasNoBatchRequest
			|| this.dialogNoCountry)
		{
			Singleton<ConfigManagerGame>.Instance.ExitGame();
		}
		else
		{
			this.ShowConnectionError();
		}
	}

	private void EtnyConnect()
	{
		base.Push<StateCheckCountry>();
	}

	/// <summary>
	/// An empty RestrictedCountries accepts every country. Otherwise the country must equal one
	/// listed entry, ignoring case; for example, "DE,AT" accepts "de" and rejects "FR". Entries are
	/// not trimmed, so "DE, AT" does not accept "AT".
	/// </summary>
	private bool IsCountryAcceptable()
	{
		XmlGameSettings xmlGameSettings = (XmlGameSettings)State.AppDataFor<GameArgumentsBase>(new string[0]).GameSettings;
		if (string.IsNullOrEmpty(xmlGameSettings.RestrictedCountries))
		{
			return true;
		}
		string[] array = xmlGameSettings.RestrictedCountries.Split(new char[]
		{
			','
		});
		for (int i = 0; i < array.Length; i++)
		{
			string country = array[i];
			if (country.Equals(this.Country, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Falls back to the generic connection-failed text when the batch result gives no details.
	/// </summary>
	private void ShowErrorString(string info)
	{
		if (string.IsNullOrEmpty(info))
		{
			info = LanguageManager.Get("StateNetworkTransfer.Text.ConnectionFailed");
		}
		this.stateMessage.ShowText(info);
		this.stateMessage.ShowButtons(false, true, true);
	}

	private void ShowConnectionError()
	{
		this.hasNoBatchRequest = true;
		this.stateMessage.ShowText(LanguageManager.Get("StateCheckCountry.Text.ConnectionError"));
		this.stateMessage.ShowButtons(
			false,
			Singleton<ConfigManagerGame>.Instance.Config.Platform.TargetFlag != MagicBuildTarget.iPhone,
			true);
	}

	/// <summary>
	/// Guarded by IsActive, so a second call, from the skip button or a late result, does nothing
	/// while the state is not active.
	/// </summary>
	private void Finish()
	{
		if (!this.IsActive)
		{
			return;
		}
		if (this.NextState != null)
		{
			base.ReplaceMeWith(this.NextState);
		}
		else
		{
			base.Finish();
		}
	}
}
