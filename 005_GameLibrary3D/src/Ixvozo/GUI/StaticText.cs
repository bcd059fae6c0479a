/*
 * Draws a UIElement's text with Direct3D's font. Render turns the layout switches into one
 * DrawTextFormat, scales ForeColor and ShadowColor by the element's Opacity, and draws the shadow
 * copies before the main text so that the text lies on top. The properties only store values, so
 * nothing changes on screen until the next Render.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Ixvozo.GUI
{
    /// <summary>
    /// A text label: draws its Text inside ScreenRect in ForeColor at the element's opacity, with an
    /// optional shadow drawn ShadowBlur times, one pixel further down and right each time and fainter.
    /// </summary>
    class StaticText : UIElement
    {
        private string text = "";
        private Color foreColor = Color.Black;
        private Color shadowColor = Color.Gray;
        private bool drawShadow;
        private int shadowBlur = 1;
        private bool singleLineMode;
        private bool expandTabs;
        private bool wordWrap = true;
        private bool clipping = true;

        public StaticText(Device Device) : base(Device)
        {
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public Color ShadowColor
        {
            get { return shadowColor; }
            set { shadowColor = value; }
        }

        public bool DrawShadow
        {
            get { return drawShadow; }
            set { drawShadow = value; }
        }

        public int ShadowBlur
        {
            get { return shadowBlur; }
            set { shadowBlur = value; }
        }

        public bool SingleLineMode
        {
            get { return singleLineMode; }
            set { singleLineMode = value; }
        }

        public bool ExpandTabs
        {
            get { return expandTabs; }
            set { expandTabs = value; }
        }

        public bool WordWrap
        {
            get { return wordWrap; }
            set { wordWrap = value; }
        }

        public bool Clipping
        {
            get { return clipping; }
            set { clipping = value; }
        }

        public override void Render()
        {
            // Nothing is drawn while the element is hidden or has no font.
            if (!Visible || font == null)
                return;

            DrawTextFormat format = DrawTextFormat.Left | DrawTextFormat.Top;
            if (wordWrap) format |= DrawTextFormat.WordBreak;
            if (singleLineMode) format |= DrawTextFormat.SingleLine;
            if (expandTabs) format |= DrawTextFormat.ExpandTabs;
            if (!clipping) format |= DrawTextFormat.NoClip;

            // Opacity is a percentage turned into an 8-bit alpha by integer division, so 50 gives
            // 12750 / 100 = 127. Values outside 0 to 100 give an alpha that Color.FromArgb rejects
            // with an exception.
            int alpha = Opacity * 255 / 100;
            Rectangle rect = ScreenRect;
            if (drawShadow)
            {
                // The farthest, faintest copy is drawn first and each nearer one over it. With
                // alpha 255 and ShadowBlur 3, the copies sit 3, 2 and 1 pixels off at alpha 85,
                // 127 and 255. A ShadowBlur of 0 or less draws no shadow.
                for (int i = shadowBlur; i > 0; i--)
                {
                    Rectangle shadowRect = rect;
                    shadowRect.Offset(i, i);
                    font.DrawText(null, text, shadowRect, format, Color.FromArgb(alpha / i, shadowColor));
                }
            }
            font.DrawText(null, text, rect, format, Color.FromArgb(alpha, foreColor));
        }
    }
}
