using Magic;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Magic.Game.Common.User.Purchase;


using DebugTools;


public class StateGameMenuLicense : State
{
    /// <summary>
    /// Button to accept the license (and close this state)
    /// </summary>
    public Button ButtonOk;

    /// <summary>
    /// Root canvas of content
    /// </summary>
    public Canvas CanvasContent;

    /// <summary>
    /// Canvas holding the license text, which is scrolled.
    /// </summary>
    public Canvas CanvasText;

    private TextScroller mTextScroller;

    /// <summary>
    /// Is called, when state becomes inactive.
    /// </summary>
    public override void OnDisable()
    {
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
		
        // An empty or missing translation means there is no license text for this build, so the
        // screen closes without being shown.
        string licenseText = InternationalManager.GetString( "StateGameMenuLicense.TextLicense", string.Empty );

        if (string.IsNullOrEmpty(licenseText))
        {
            Disable();
            return;
        }

        // if the current platform is android standalone and we are not a FlavorToBeReleasedOnGoogleSore, skip license agreement
        bool isNonAmazonAndroid = ApplicationUtils.CurrentPlatform == ApplicationPlatform.STANDALONE;

        // Standalone builds not released for the Google market close the screen without asking, so
        // AcceptedLicense is not set.
        if (isNonAmazonAndroid && !ApplicationUtils.IsAvailableForSalesInGoogleMarket)
        {
            Disable();
            return;
        }

        Get<MenuBarManager>().ShowCancelButton(this);

        Load(GuiReader.Read(this, "StateGameMenuLicense", null));

        // Any touch stops the automatic scrolling so the user can read or scroll by hand.
        RootControl.OnTouchUpCallback = DetectAnyTouch;

        mTextScroller = new TextScroller(CanvasText, TextScroller.Settings.DEFAULT);

        ButtonOk.OnTouchUpAsButtonCallback = ButtonOk_OnTouchUpAsButtonCallback;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Scrolling pauses while the content is hidden or another modal state covers this one.
        if (mTextScroller != null && CanvasContent != null  && CanvasContent.Visible && !IsDisabledByModalState)
        {
            mTextScroller.Update();
        }
    }

    private void SetLicenseAsCheckedInProfile()
    {
        XmlGameUserConfig userConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;
        userConfig.AcceptedLicense = true;
        // The flag is saved before closing so the license is not asked again after a restart.
        Get<UserConfigManager>().Save();
        Disable();
    }

    protected void DetectAnyTouch()
    {
        mTextScroller.Disable();
    }

    private void ButtonOk_OnTouchUpAsButtonCallback(Button sender)
    {
        SetLicenseAsCheckedInProfile();
    }
}
