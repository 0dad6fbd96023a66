using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>Whether an image shows its texture; the control itself may stay visible.</summary>
    public struct Visual
    {
        public bool Visible;
    }

    /// <summary>A texture, tinted by Color.</summary>
    public class Image : Control
    {
        public Color Color = Color.white;

        public Visual Visual = new Visual { Visible = true };

        public Texture2D Texture
        {
            get { return Image; }
            set { Image = value; }
        }

        protected override void DrawSelf()
        {
            if (Visual.Visible && Image != null)
            {
                GUI.DrawTexture(area, Image, ScaleMode.ScaleToFit);
            }
        }
    }
}
