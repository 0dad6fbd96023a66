using System.Collections.Generic;
using System.Linq;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Pages through the canvases inside the first canvas of the given one, showing one page at a
    /// time; its "&lt;" and "&gt;" buttons turn to the page before or after. Update shows the
    /// current page.
    /// </summary>
    public class Swiper
    {
        public enum Type
        {
            HORIZONTAL,
        }

        public enum SwiperType
        {
            FIXED_POSITION,
        }

        private readonly Canvas canvas;

        private readonly Button previous = new Button { Text = "<", Visible = false };

        private readonly Button next = new Button { Text = ">", Visible = false };

        private List<Canvas> pages = new List<Canvas>();

        private int current;

        public Swiper(Canvas canvas, Type type, SwiperType swiperType)
        {
            this.canvas = canvas;
            previous.OnTouchUpAsButtonCallback = button => current--;
            next.OnTouchUpAsButtonCallback = button => current++;
            canvas.AddChild(previous);
            canvas.AddChild(next);
        }

        /// <summary>Takes the pages as they are now and starts on the first.</summary>
        public void Init()
        {
            Canvas content = canvas.Children.OfType<Canvas>().FirstOrDefault();
            pages = content == null ? new List<Canvas>() : content.Children.OfType<Canvas>().ToList();
            current = 0;
        }

        public void MoveIntoView(Canvas page)
        {
            current = System.Math.Max(0, pages.IndexOf(page));
        }

        public void Update()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Visible = i == current;
            }
            previous.Visible = current > 0;
            next.Visible = current < pages.Count - 1;
        }
    }
}
