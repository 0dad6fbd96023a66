/*
 * Paints a full-screen solid blue background and centres Message, a blank line and ExtraMessage in
 * white label text.
 */
using UnityEngine;

internal class StateFatalError : State
{
    public string ExtraMessage;

    public string Message;

    private Texture2D backgroundTexture;

    private GUIStyle labelStyle;

    public void OnGUI()
    {
        // Style and texture are built lazily on the first OnGUI call because GUI.skin can only be
        // read inside GUI callbacks; labelStyle doubles as the "already built" flag for both.
        if (labelStyle == null)
        {
            labelStyle = new GUIStyle(GUI.skin.FindStyle("label"));
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.normal.textColor = new Color(1f, 1f, 1f);
            // A 1x1 texture stretched across the screen gives a solid fill, and making it
            // unreadable after Apply frees its CPU-side copy.
            backgroundTexture = new Texture2D(1, 1);
            backgroundTexture.SetPixel(0, 0, Color.blue);
            backgroundTexture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        }
        Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
        GUI.DrawTexture(screenRect, backgroundTexture, ScaleMode.StretchToFill);
        GUI.Label(screenRect, Message + "\n\n" + ExtraMessage, labelStyle);
    }
}
