/*
 * Advances a canvas's view position downward by Speed times the frame time on each Update call,
 * until Disable stops it; the caller must call Update every frame.
 */
using System;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>Scrolls a canvas's view down its content by itself, until the end or until disabled.</summary>
    public class TextScroller
    {
        public class Settings
        {
            public static readonly Settings DEFAULT = new Settings();

            /// <summary>Units per second.</summary>
            public float Speed = 20f;
        }

        private readonly Canvas canvas;

        private readonly Settings settings;

        private bool enabled = true;

        public TextScroller(Canvas canvas, Settings settings)
        {
            this.canvas = canvas;
            this.settings = settings;
        }

        public void Disable()
        {
            enabled = false;
        }

        public void Update()
        {
            if (enabled)
            {
                // E.g. Speed 20 and a 0.05 s frame add 1 unit; Min stops y at ScrollHeight, not
                // beyond.
                canvas.ViewPosition.y = Math.Min(canvas.ViewPosition.y + settings.Speed * Time.deltaTime, canvas.ScrollHeight);
            }
        }
    }
}
