using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>A text field named by its id; what is typed into it becomes its text.</summary>
    public class TextInput : Control
    {
        protected override void DrawSelf()
        {
            GUI.SetNextControlName(Id);
            Text = GUI.TextField(area, Text ?? "");
        }
    }
}
