using System;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>A button: drawn with its text, or its id when it has none; pressing it calls its callback.</summary>
    public class Button : Control
    {
        public Action<Button> OnTouchUpAsButtonCallback;

        public Action<Button> MyAction
        {
            get { return OnTouchUpAsButtonCallback; }
            set { OnTouchUpAsButtonCallback = value; }
        }

        public Action<Button> Clicked
        {
            get { return OnTouchUpAsButtonCallback; }
            set { OnTouchUpAsButtonCallback = value; }
        }

        protected string Caption
        {
            get { return string.IsNullOrEmpty(Text) ? Id : Text; }
        }

        protected override void DrawSelf()
        {
            if (GUI.Button(area, Caption))
            {
                OnTouchUpAsButtonCallback?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// A button that stays checked when pressed; checking it unchecks the other radio buttons of
    /// its layout.
    /// </summary>
    public class RadioButton : Button
    {
        public bool Checked;

        public void SetChecked(bool isChecked)
        {
            if (isChecked)
            {
                Control root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                root.GetAllControlsByType<RadioButton>().ForEach(radioButton => radioButton.Checked = false);
            }
            Checked = isChecked;
        }

        protected override void DrawSelf()
        {
            if (GUI.Toggle(area, Checked, Caption) != Checked)
            {
                SetChecked(true);
                OnTouchUpAsButtonCallback?.Invoke(this);
            }
        }
    }
}
