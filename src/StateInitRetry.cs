/*
 * Retry screen for a failed start-up download. Each GUI pass draws a localised failure label with
 * Retry and Cancel buttons along the bottom of the screen. Retry calls b(); Cancel calls
 * UpdateManager.aL() and then MagicApplication.aH().
 */
using UnityEngine;

public class StateInitRetry : State
{
    private Texture2D splashTexture;

    private Rect retryButtonRect;

    private Rect cancelButtonRect;

    private Rect labelRect;

    private GUIStyle labelStyle;

    /// <summary>
    /// Set when the splash lookup returned null, so the lookup is not repeated every frame.
    /// </summary>
    private bool splashMissing;

    public override void ag()
    {
        base.ag();
        if (!splashMissing && splashTexture == null)
        {
            splashTexture = StateInitBackground.g("SplashLoading.png");
            splashMissing = splashTexture == null;
        }
        // Style and rectangles are computed once, on the first frame the skin exists, so later
        // screen size changes are not picked up.
        if (MagicApplication.ag().GuiSkin != null && labelStyle == null)
        {
            labelStyle = new GUIStyle(MagicApplication.ag().GuiSkin.FindStyle("Label"));
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.normal.textColor = Color.black;
            // Layout is designed for a 320-pixel-high screen and scaled uniformly. At height 640
            // the scale is 2, the label sits 100 px above the bottom, and each 200x50 button sits
            // 20 px to either side of the horizontal centre.
            float scale = (float)Screen.height / 320f;
            labelRect = new Rect(0f, (float)Screen.height - 50f * scale, Screen.width, 25f * scale);
            retryButtonRect = new Rect((float)Screen.width / 2f - 110f * scale, (float)Screen.height - 25f * scale, 100f * scale, 25f * scale);
            cancelButtonRect = new Rect((float)Screen.width / 2f + 10f * scale, (float)Screen.height - 25f * scale, 100f * scale, 25f * scale);
        }
        GUI.Label(labelRect, GetFailedText(), labelStyle);
        if (GUI.Button(retryButtonRect, GetRetryText()))
        {
            b();
        }
        if (GUI.Button(cancelButtonRect, GetCancelText()))
        {
            State.ar<UpdateManager>().aL();
            MagicApplication.aH();
        }
    }

    /// <summary>
    /// Button and label texts are German when the system language is German and English otherwise.
    /// </summary>
    private string GetCancelText()
    {
        if (Application.systemLanguage == SystemLanguage.German)
        {
            return "Abbrechen";
        }
        return "Cancel";
    }

    private string GetFailedText()
    {
        if (Application.systemLanguage == SystemLanguage.German)
        {
            return "Download fehlgeschlagen";
        }
        return "Download failed";
    }

    private string GetRetryText()
    {
        if (Application.systemLanguage == SystemLanguage.German)
        {
            return "Wiederholen";
        }
        return "Retry";
    }
}
