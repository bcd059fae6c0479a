/*
 * Draws a dotted underline in the syntax editor, red unless another color is given, and remembers
 * the rectangle it last drew. RequestInfoButton sets a flag and adds the indicator again over the
 * same span. The next DrawMarks call updates Bounds first and then raises ShowInfoButton once, so
 * handlers can read where the span was drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor
{
    class SmartHelpIndicator : SpanIndicator
    {
        public event EventHandler ShowInfoButton;

        Color indicatorColor = Color.Red;
        Rectangle bounds;
        Pen pen;
        bool infoButtonRequested;
        Document document;

        public SmartHelpIndicator(Document Document)
            : base("", 500, false, IndicatorMarks.Marks)
        {
            document = Document;
            pen = new Pen(indicatorColor);
        }

        public SmartHelpIndicator(Document Document, Color IndicatorColor)
            : base("", 500, false, IndicatorMarks.Marks)
        {
            document = Document;
            indicatorColor = IndicatorColor;
            pen = new Pen(indicatorColor);
        }

        public Rectangle Bounds
        {
            get { return bounds; }
        }

        public void RequestInfoButton()
        {
            infoButtonRequested = true;
            // Offset and Length are read before Remove so that the same span is restored.
            int offset = Offset;
            int length = Length;
            document.Indicators.Remove(this);
            document.Indicators.Add(this, offset, length);
        }

        protected override bool ExpandOnBoundaries
        {
            get { return true; }
        }

        protected override void DrawMarks(Graphics g, Rectangle bounds)
        {
            this.bounds = bounds;
            int x = bounds.X;
            // The dots sit three pixels above the bottom of the span.
            int y = bounds.Y + bounds.Height - 3;
            while (x < bounds.X + bounds.Width)
            {
                Rectangle r = new Rectangle(x, y, 1, 1);
                g.DrawRectangle(pen, r);
                // One dot every four pixels, so a span at X 0 with width 10 gets dots at 0, 4 and
                // 8.
                x += 4;
            }

            if (infoButtonRequested)
            {
                // Cleared before the event is raised, so each request raises it only once.
                infoButtonRequested = false;
                if (ShowInfoButton != null)
                    ShowInfoButton(this, EventArgs.Empty);
            }
        }
    }
}
