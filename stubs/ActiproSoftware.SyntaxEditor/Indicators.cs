// Stand-in for SyntaxEditor's span indicators (written from 006's calls): marks over ranges of the
// text (syntax errors, breakpoints, the next statement) that move with the text as it changes.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// What an indicator draws.
	/// </summary>
	[Flags]
	public enum IndicatorMarks
	{
		/// <summary>
		/// DrawMarks over the span, after the text (by default a squiggle in Color).
		/// </summary>
		Marks = 1,
		/// <summary>
		/// The span's background in Color, under the text.
		/// </summary>
		Background = 2,
		/// <summary>
		/// DrawGlyph in the indicator margin beside the span's first line (by default a dot).
		/// </summary>
		Glyph = 4
	}

	/// <summary>
	/// An indicator over Length characters from Offset, set when it is added to a document's
	/// Indicators.
	/// </summary>
	public class SpanIndicator
	{
		/// <param name="fullLine">The background covers the whole width of the span's lines.</param>
		/// <param name="displayPriority">Indicators with a higher priority are drawn over others.</param>
		public SpanIndicator(string name, int displayPriority, bool fullLine, IndicatorMarks marks)
		{
			Name = name;
			DisplayPriority = displayPriority;
			FullLine = fullLine;
			Marks = marks;
			Color = Color.Red;
		}

		public string Name { get; private set; }

		public int DisplayPriority { get; private set; }

		public bool FullLine { get; private set; }

		public IndicatorMarks Marks { get; private set; }

		public Color Color { get; set; }

		public int Offset { get; internal set; }

		public int Length { get; internal set; }

		/// <summary>
		/// Whether text inserted right at the span's start or end becomes part of it.
		/// </summary>
		protected internal virtual bool ExpandOnBoundaries
		{
			get { return false; }
		}

		/// <param name="bounds">The span's part on one line.</param>
		protected internal virtual void DrawMarks(Graphics g, Rectangle bounds)
		{
			List<Point> points = new List<Point>();
			for (int x = bounds.X, i = 0; x <= bounds.Right; x += 2, i++)
				points.Add(new Point(x, bounds.Bottom - 1 - (i % 2) * 2));
			if (points.Count > 1)
			{
				using (Pen pen = new Pen(Color))
					g.DrawLines(pen, points.ToArray());
			}
		}

		/// <param name="bounds">The indicator margin beside the line.</param>
		protected internal virtual void DrawGlyph(Graphics g, Rectangle bounds)
		{
			int size = Math.Min(bounds.Width, bounds.Height) - 4;
			using (Brush brush = new SolidBrush(Color))
				g.FillEllipse(brush, bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
		}
	}

	/// <summary>
	/// The yellow mark of the statement where the debugger stopped.
	/// </summary>
	public class NextStatementIndicator : SpanIndicator
	{
		public NextStatementIndicator()
			: base("NextStatement", 1000, false, IndicatorMarks.Background | IndicatorMarks.Glyph)
		{
			Color = Color.Yellow;
		}
	}

	/// <summary>
	/// A document's indicators, kept in display priority order.
	/// </summary>
	public class IndicatorCollection
	{
		readonly Document document;
		readonly List<SpanIndicator> indicators = new List<SpanIndicator>();

		internal IndicatorCollection(Document document)
		{
			this.document = document;
		}

		public int Count
		{
			get { return indicators.Count; }
		}

		public SpanIndicator this[int index]
		{
			get { return indicators[index]; }
		}

		public void Add(SpanIndicator indicator, int offset, int length)
		{
			indicator.Offset = Math.Max(0, Math.Min(offset, document.Length));
			indicator.Length = Math.Max(0, Math.Min(length, document.Length - indicator.Offset));
			int index = 0;
			while (index < indicators.Count && indicators[index].DisplayPriority <= indicator.DisplayPriority)
				index++;
			indicators.Insert(index, indicator);
			document.OnChanged();
		}

		public void Remove(SpanIndicator indicator)
		{
			if (indicators.Remove(indicator))
				document.OnChanged();
		}

		public void Clear()
		{
			indicators.Clear();
			document.OnChanged();
		}

		/// <summary>
		/// Moves the spans with a change of deleted characters at offset replaced by inserted ones.
		/// </summary>
		internal void Adjust(int offset, int deleted, int inserted)
		{
			foreach (SpanIndicator indicator in indicators)
			{
				bool expand = indicator.ExpandOnBoundaries;
				int start = Map(indicator.Offset, offset, deleted, inserted, !expand);
				int end = Map(indicator.Offset + indicator.Length, offset, deleted, inserted, expand);
				indicator.Offset = start;
				indicator.Length = Math.Max(0, end - start);
			}
		}

		/// <param name="after">Whether a position right at the change ends up after the insertion.</param>
		static int Map(int position, int offset, int deleted, int inserted, bool after)
		{
			if (position < offset || (position == offset && !after))
				return position;
			return Math.Max(offset, position - deleted) + inserted;
		}
	}
}
