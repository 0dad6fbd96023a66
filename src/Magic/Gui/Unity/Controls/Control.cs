using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Base GUI widget, read from a layout. It draws through UnityEngine.GUI, then its children.
    /// </summary>
    public class Control
    {
        public string Id;

        public string Text;

        /// <summary>Where the control is now; initialArea is where the layout put it.</summary>
        public Rect area;

        public Rect initialArea;

        public bool Visible = true;

        /// <summary>The texture an image shows.</summary>
        public Texture2D Image;

        public List<Control> Children = new List<Control>();

        internal Control Parent;

        /// <summary>Called once, before the first drawing after the layout was read.</summary>
        public Action OnLoadingFinishedCallback;

        /// <summary>Called in each frame with a touch (a click anywhere) while the control is drawn.</summary>
        public Action OnTouchUpCallback;

        public bool IsVisible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        public Action InitCompleteDelegate
        {
            get { return OnLoadingFinishedCallback; }
            set { OnLoadingFinishedCallback = value; }
        }

        public void Enable()
        {
            Visible = true;
        }

        public void Set(string text)
        {
            Text = text;
        }

        public void SetId(string id)
        {
            Id = id;
        }

        /// <summary>Every control of type T below this one, depth first.</summary>
        public List<T> GetAllControlsByType<T>() where T : Control
        {
            return Children.SelectMany(child => child.GetAllControlsByType<T>().Prepend(child as T)).Where(control => control != null).ToList();
        }

        /// <summary>The first control of type T below this one with this id, or null.</summary>
        public T GetControlById<T>(string id) where T : Control
        {
            return GetAllControlsByType<T>().FirstOrDefault(control => control.Id == id);
        }

        /// <summary>A copy of this control, with copies of its children when deep, not yet placed anywhere.</summary>
        public Control Clone(bool deep)
        {
            Control copy = (Control)MemberwiseClone();
            copy.Parent = null;
            copy.Children = deep ? Children.Select(child => child.Clone(true)).ToList() : new List<Control>();
            copy.Children.ForEach(child => child.Parent = copy);
            return copy;
        }

        /// <summary>A new control made from this one as a template.</summary>
        public Control New()
        {
            return Clone(true);
        }

        public void Draw()
        {
            if (!Visible)
            {
                return;
            }
            Action loadingFinished = OnLoadingFinishedCallback;
            OnLoadingFinishedCallback = null;
            loadingFinished?.Invoke();
            DrawSelf();
            foreach (Control child in Children.ToArray())
            {
                child.Draw();
            }
            if (OnTouchUpCallback != null && Input.GetMouseButtonUp(0))
            {
                OnTouchUpCallback();
            }
        }

        protected virtual void DrawSelf()
        {
        }
    }
}
