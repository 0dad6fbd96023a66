/*
 * Modal screen where the user picks a location from the edition's list. On enable it marks the
 * location as chosen in the user config and remembers the profile's current location. LoadContent
 * clones the hidden template page once per page of flags and fills one flag and radio button per
 * image slot. Tapping a radio button stores that location's id; OK applies the stored id through
 * LocationManager, while cancel just closes. AdaptSize runs after the GUI has loaded to lay out
 * the pages side by side, check the current location and set up the swiper. OnDisable saves the
 * config.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Manager;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

using UnityEngine;
using DebugTools;
using System.Linq;


[Serializable]
public class StateGameMenuLocation : State
{
	[OptionalField(new MagicPlatform[]{})]	public Button	ButtonOk;
	[OptionalField(new MagicPlatform[]{})]	public Button	ButtonCancel;
	
	[OptionalField(new MagicPlatform[]{})]	public Canvas			CanvasContent;
	
											public Canvas			CanvasFlags;
											public Canvas			CanvasDots;
											public Canvas			CanvasModeSwipe;
											public Canvas			CanvasPage;
											public Canvas			CanvasSwipeContent;
											public Image			ImageDots;

	protected List<Canvas>					mCanvasPagesList;

											/// <summary>
											/// Alpha values that LocationEntry.Activate applies to
											/// a flag image.
											/// </summary>
											protected const float	ACTIVATION_ALPHA = 1.0f;
											protected const float	INACTIVATION_ALPHA = 0.3f;
	
	private Swiper 							mModeSwiper;
	protected bool							mExitWithOk;

		//=============================//
		//	   PROTECTED MEMBERS       //
		//=============================//

	protected class LocationEntry
	{
		public XmlAppLocation		Location;
		public RadioButton			RadioButton;
		public Image				Image;

		/// <summary>
		/// Sets only the image's alpha: full for active, 0.3 for inactive.
		/// </summary>
		public virtual void Activate( bool activate = true )
		{
			Image.Color.a = activate ? ACTIVATION_ALPHA : INACTIVATION_ALPHA;
		}
	}

	protected XmlProfile	mProfile;
	/// <summary>
	/// Starts as the profile's current location and is overwritten by each radio tap, so OK without
	/// a tap reapplies the current location.
	/// </summary>
	private int			mOldLocation;

	private List<LocationEntry> mLocationEntries = new List<LocationEntry>();

		//==========================//
		//	   PUBLIC METHODS       //
		//==========================//


	/// <summary>
	/// Is called, when state becomes inactive.
	/// </summary>
	public override void OnDisable()
	{
		// Saving happens on every exit, including cancel, so the LocationChosen flag set in
		// OnEnable is stored either way.
		Get<UserConfigManager>().Save();

		Get<MenuBarManager>().HideCancelButton(this);
		base.OnDisable();
	}

	/// <summary>
	/// Is called, when state becomes active.
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		IsModal = true;
		
		Get<MenuBarManager>().ShowCancelButton(this);

		XmlGameUserConfig userConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;
		userConfig.LocationChosen = true;
		mExitWithOk = true;

		mProfile = Get<ProfileManager>().CurrentProfile;
		mOldLocation = mProfile.Player.Location;

		XmlAppEdition edition = Get<GameArgumentsBase>().Edition;
		// Without locations the screen closes at once and no GUI is loaded.
		if( edition.Locations.Length>0 )
		{		
			Load(GuiReader.Read(this, "StateGameMenuLocation", null));
			
			if(ButtonOk != null)
			{
				ButtonOk.OnTouchUpAsButtonCallback = ButtonLocationChosen;
			}
			
			if(ButtonCancel != null)
			{
				ButtonCancel.OnTouchUpAsButtonCallback = ButtonCancel_OnTouchUpAsButtonCallback;
			}
																	
			LoadContent(true);

			RootControl.Enable();
		}
		else
		{
			Disable();
		}
	}

	/// <summary>
	/// Called through OnLoadingFinishedCallback, because page widths are only known once loading
	/// has finished.
	/// </summary>
	protected void AdaptSize()
	{
		int i = 0;
		foreach (Canvas page in mCanvasPagesList)
		{
			// Page i is shifted by i page widths, so the pages line up horizontally for swiping.
			page.MoveAlignBy( i * page.area.width );
			++i;
		}

		LocationEntry currentLocationEntry = mLocationEntries.Find( IsCurrentLocation );
		if( currentLocationEntry != null )
		{
			currentLocationEntry.RadioButton.SetChecked(true);
		}

		// Offsets the dots canvas by half of (1 - initial width) times the current dots width.
		float posInDotCanvas = ImageDots.area.width * ( 1.0f - ImageDots.initialArea.width ) * 0.5f;
		CanvasDots.MoveAlignBy(CanvasDots.area.xMin + posInDotCanvas);

		mModeSwiper.Init();
		// Scrolls to the first page holding a checked radio button, or to the first page when none
		// is checked.
		mModeSwiper.MoveIntoView(mCanvasPagesList.Find(p=>IsLocationPage(p))??mCanvasPagesList[0]);
	}

	/// <summary>
	/// Is called, when the state is updated.
	/// </summary>
	public override void UpdateOrdered()
	{
		// The swiper reacts only while the content is visible and no other modal state blocks this
		// one.
		if(mModeSwiper!=null && CanvasContent != null  && CanvasContent.Visible && !IsDisabledByModalState)
		{
			mModeSwiper.Update();
		}
		
		base.UpdateOrdered();
	}

	protected void ExitScreen()
	{
		// Applies the selected id through LocationManager before closing.
		LocationManager.Instance.SetProfileLocationViaInput(mOldLocation);

		Disable();
	}

	private void LoadContent( bool clear = false )
	{
		CanvasPage.Visible = false;
		// The number of Image controls in the template sets how many flags fit on one page.
		int controlsCountPerList = CanvasPage.GetAllControlsByType<Image>().Count;
		mCanvasPagesList = new List<Canvas>();
		mLocationEntries = new List<LocationEntry>();

		XmlAppLocation[] locations = Get<GameArgumentsBase>().Edition.Locations;

		// Example: 7 locations with 3 slots per page give ceil(7/3) = 3 pages, and the last page
		// holds one entry.
		int listCount = (int) Math.Ceiling(1.0f * locations.Length / controlsCountPerList);

		for( int i = 0; i < listCount; ++i )
		{
			Canvas changeScreenCopy = (Canvas)CanvasPage.New();
			CanvasSwipeContent.AddChild(changeScreenCopy);
			changeScreenCopy.Visible = true;
			changeScreenCopy.SetId("Content" + i );

			for( int j = 0; j < controlsCountPerList; ++j )
			{
				int locationIndex = j + i * controlsCountPerList;
				if( locationIndex < locations.Length )
				{
					LocationEntry entry = CreateLocationEntry( j );
					entry.Image = changeScreenCopy.GetControlById<Image>("ImageFlag"+j);
					entry.Location = locations[locationIndex];
					entry.Image.Visual.Visible = true;
					if (entry.Image != null)
					{
						entry.Image.Texture = AssetBundleManager.Load(
							this,
							"Gui/Textures/Avatar/Flag/" + locations[locationIndex].Flag + ".png", true) as Texture2D;
					}

					RadioButton radioButton = changeScreenCopy.GetControlById<RadioButton>("RadioButtonFlag" + j);					
					if (radioButton != null)
					{
						entry.RadioButton = radioButton;
						// entry is declared inside the loop, so each callback captures its own
						// location.
						radioButton.OnTouchUpAsButtonCallback = ( sender => { mOldLocation = entry.Location.Id; } );
					}
				
					mLocationEntries.Add( entry );
				}
				else
				{
					// Slots past the last location stay as they are in the template.
					break;
				}
			}
			mCanvasPagesList.Add(changeScreenCopy);
		}

		mModeSwiper = new Swiper(CanvasModeSwipe, Swiper.Type.HORIZONTAL, Swiper.SwiperType.FIXED_POSITION);

		Rect newPos = ImageDots.initialArea;
		// Example: 3 pages make the dots image 0.3 wide; 10 or more pages clamp it to full width.
		newPos.width = Mathf.Clamp01(0.1f * mCanvasPagesList.Count);

		ImageDots.area = newPos;

		RootControl.OnLoadingFinishedCallback = AdaptSize;
	}

	/// <summary>
	/// Factory that subclasses override to supply a derived entry; the argument is the slot index
	/// within its page.
	/// </summary>
	protected virtual LocationEntry CreateLocationEntry( int locationIndex )
	{
		return new LocationEntry();
	}

	private void ButtonLocationChosen(Button sender)
	{
		ExitScreen();
	}

	private void ButtonCancel_OnTouchUpAsButtonCallback(Button sender)
	{
		Disable();
	}

	private bool IsCurrentLocation(LocationEntry locationEntry)
	{
		return locationEntry.Location.Id == mProfile.Player.Location;
	}

	private static bool IsLocationPage(Canvas canvas)
	{
		// A page counts as the location page when any of its radio buttons is checked.
		return canvas.GetAllControlsByType<RadioButton>().FirstOrDefault(IsRadioButtonChecked) != null;
	}

	private static bool IsRadioButtonChecked(RadioButton radioButton)
	{
		bool isChecked = true;
		return radioButton.Checked == isChecked;
	}
}
