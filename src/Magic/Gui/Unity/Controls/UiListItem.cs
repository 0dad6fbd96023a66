using System;

namespace Magic.Gui.Unity.Controls
{
    public enum UiListItemType
    {
        USER,
    }

    /// <summary>A list of rows in a canvas, whose view Update keeps within the rows.</summary>
    public class UiListItem
    {
        private readonly Canvas canvas;

        public UiListItem(Canvas canvas, UiListItemType type)
        {
            this.canvas = canvas;
        }

        public void Update()
        {
            canvas.ViewPosition.y = Math.Min(Math.Max(canvas.ViewPosition.y, 0f), canvas.ScrollHeight);
        }

        /// <summary>Releases what the list holds between rebuilds; it holds nothing beyond its canvas, whose rows stay.</summary>
        public void Destruct()
        {
        }
    }
}
