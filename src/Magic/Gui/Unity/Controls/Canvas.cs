using System;
using System.Linq;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>A control that holds others; its view can be scrolled over its content.</summary>
    public class Canvas : Control
    {
        /// <summary>How far the view is scrolled into the content.</summary>
        public Vector2 ViewPosition;

        public Rect Rect
        {
            get { return area; }
        }

        public float Height
        {
            get { return area.height; }
        }

        public float Y
        {
            get { return area.y; }
            set { area.y = value; }
        }

        public float Top
        {
            get { return Y; }
            set { Y = value; }
        }

        /// <summary>How far the view can scroll down: the content's bottom less the canvas height.</summary>
        internal float ScrollHeight
        {
            get { return Math.Max(0f, Children.Select(child => child.area.y + child.area.height).DefaultIfEmpty(0f).Max() - area.height); }
        }

        public void AddChild(Control child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public void AddControl(Control child)
        {
            AddChild(child);
        }

        public void RemoveThis()
        {
            Parent?.Children.Remove(this);
            Parent = null;
        }

        /// <summary>Puts the canvas's left edge at x.</summary>
        public void MoveAlignBy(float x)
        {
            area.x = x;
        }

        /// <summary>Takes the present areas as the initial ones, down the tree, and scrolls the view back to the top.</summary>
        public void InitDeep()
        {
            foreach (Control control in GetAllControlsByType<Control>().Prepend(this))
            {
                control.initialArea = control.area;
                if (control is Canvas canvas)
                {
                    canvas.ViewPosition = new Vector2(0f, 0f);
                }
            }
        }
    }
}
