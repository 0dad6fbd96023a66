using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>A line of text.</summary>
    public class Label : Control
    {
        protected override void DrawSelf()
        {
            GUI.Label(area, Text);
        }
    }

    /// <summary>A block of text; it draws as a label does.</summary>
    public class Text : Label
    {
    }
}
