using System.Windows.Forms;
using System.Drawing;

namespace Velrenor.Controls
{
    /// <summary>
    /// A scroll arrow that its owner paints on itself (RenderButton) at Bounds, and hit-tests
    /// there; it is never added to a form.
    /// </summary>
    public class ScrollButtonControl : Control
    {
        private ScrollButton arrow = ScrollButton.Up;

        public ScrollButton Arrow
        {
            get { return arrow; }
            set { arrow = value; }
        }

        public void RenderButton(Graphics graphics)
        {
            ControlPaint.DrawScrollButton(graphics, Bounds, arrow, Enabled ? ButtonState.Flat : ButtonState.Flat | ButtonState.Inactive);
        }
    }
}
