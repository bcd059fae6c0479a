/*
 * A lazily created GUIManager shared through GameUI3D, and a TextLabel wrapper that script code
 * uses to show text. Each TextLabel builds a StaticText on the active device, registers it with
 * the shared manager, and forwards most properties to it. Color indexes are kept alongside their
 * mapped colors, and the font name and size are cached so a repeat SetFont call is skipped. Mouse
 * enter and leave events keep Hover current. Disposing a label removes it from the shared manager;
 * GameUI3D.Dispose releases the manager, and the next ActiveGUI read creates a fresh, empty one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DrawingLibrary2D = DrawingLibrary;
using KPL.Extensibility;

namespace GameLibrary3D {
	/// <summary>
	/// This type represents a namespace with the alias of GameUI3D
	/// and is merged with GameLibrary3D at runtime.
	/// 
	/// This class is not actually used or instantiable by the script.  It
	/// is used by the compiler to resolve the GameUI3D namespace.
	/// </summary>
	[Extension(true), NamespaceAlias("GameUI3D")]
	public class GameUI3D {
		/// <summary>
		/// Static, so every TextLabel registers with the same manager.
		/// </summary>
		private static Ixvozo.GUI.GUIManager manager;

		/// <summary>
		/// Gets the current instance of the user interface manager
		/// </summary>
		internal static Ixvozo.GUI.GUIManager ActiveGUI {
			// Created on first read, so labels made after GameUI3D.Dispose go into a new manager
			// that has none of the earlier labels.
			get {
				if (manager == null) {
					manager = new Ixvozo.GUI.GUIManager();
				}
				return manager;
			}
		}

		internal static void Dispose() {
			if (manager != null) {
				manager.Dispose();
				manager = null;
			}
		}
	}

	[NamespaceAlias("GameUI3D"), Extension]
	public class TextLabel : IDisposable {
		private Ixvozo.GUI.StaticText label;
		private Font font;
		private bool hover;
		private string fontName;
		private int fontSize;
		/// <summary>
		/// Palette indexes are stored so the getters return the index, not the mapped color; the
		/// constructor overwrites foreColor with 8 through Color.
		/// </summary>
		private int foreColor = 137;
		private int shadowColor = 8;

		public TextLabel() {
			label = new Ixvozo.GUI.StaticText(Game3D.ActiveDevice);
			label.Size = new Size(100, 20);
			label.ExpandTabs = true;

			label.MouseEnter += new Ixvozo.GUI.UIElement.MouseEventHandler(label_MouseEnter);
			label.MouseLeave += new Ixvozo.GUI.UIElement.MouseEventHandler(label_MouseLeave);

			// fontName starts null, so this first SetFont call always builds the fonts.
			Color = 8;
			SetFont("Arial", 12);
			// Add also sets the label's GuiManager back-reference.
			GameUI3D.ActiveGUI.Add(label);
		}

		#region Public Properties

		public bool Hover {
			get {
				return hover;
			}
			set {
				// A later mouse enter or leave event overwrites a value set here.
				hover = value;
			}
		}

		public int Opacity {
			get {
				return label.Opacity;
			}
			set {
				// Clamped to 0..100: 150 becomes 100, -5 becomes 0.
				label.Opacity = Math.Min(100, Math.Max(0, value));
			}
		}

		public bool DrawShadow {
			get {
				return label.DrawShadow;
			}
			set {
				label.DrawShadow = value;
			}
		}

		public int ShadowBlur {
			get {
				return label.ShadowBlur;
			}
			set {
				label.ShadowBlur = value;
			}
		}

		public int ShadowColor {
			get {
				return shadowColor;
			}
			set {
				shadowColor = value;
				label.ShadowColor = Constants.Colors.MapIndexToColor(value);
			}
		}

		public bool SingleLineMode {
			get {
				return label.SingleLineMode;
			}
			set {
				label.SingleLineMode = value;
			}
		}

		public bool WordWrap {
			get {
				return label.WordWrap;
			}
			set {
				label.WordWrap = value;
			}
		}

		public bool Clipping {
			get {
				return label.Clipping;
			}
			set {
				label.Clipping = value;
			}
		}

		public string Text {
			get {
				return label.Text;
			}
			// Typed escape pairs become control characters, so backslash followed by n turns into
			// a newline; a null value throws from Replace.
			set {
				//Replace escaped sequences with their control characters
				string text = value.Replace("\\r", "\r");
				text = text.Replace("\\t", "\t");
				text = text.Replace("\\n", "\n");
				label.Text = text;
			}
		}

		public DrawingLibrary.Point Location {
			get {
				DrawingLibrary.Point pt = new DrawingLibrary.Point();
				pt.X = label.Location.X;
				pt.Y = label.Location.Y;
				return pt;
			}
			set {
				// The casts truncate toward zero, so 10.7 becomes 10.
				label.Location = new Point((int)value.X, (int)value.Y);
			}
		}

		public int Width {
			get {
				return label.Size.Width;
			}
			set {
				label.Size = new Size(value, label.Size.Height);
			}
		}

		public int Height {
			get {
				return label.Size.Height;
			}
			set {
				label.Size = new Size(label.Size.Width, value);
			}
		}

		public int Color {
			get {
				return foreColor;
			}
			set {
				foreColor = value;
				label.ForeColor = Constants.Colors.MapIndexToColor(value);
			}
		}

		#endregion

		public void SetFont(string FontName, int Size) {
			// Returning early here keeps any style applied by SetFontStyle, since that method
			// leaves the cached name and size unchanged.
			if (FontName == fontName &&
				Size == fontSize) return;
			// Both the GDI font and the Direct3D font built from it are released before being
			// replaced.
			if (font != null) font.Dispose();
			if (label.Font != null) label.Font.Dispose();
			font = new Font(FontName, Size);
			label.Font = new Microsoft.DirectX.Direct3D.Font(Game3D.ActiveDevice, font);
			fontName = FontName;
			fontSize = Size;
		}

		public void SetFontStyle(bool Bold, bool Italic, bool Underline) {
			FontStyle fs = FontStyle.Regular;
			if (Bold) fs |= FontStyle.Bold;
			if (Italic) fs |= FontStyle.Italic;
			if (Underline) fs |= FontStyle.Underline;
			// The flags replace the previous style rather than adding to it: passing all false
			// returns the font to regular. Relies on font being set, which the constructor's
			// SetFont call ensures.
			font = new Font(font.FontFamily, font.Size, fs);
			label.Font = new Microsoft.DirectX.Direct3D.Font(Game3D.ActiveDevice, font);
		}

		public void MoveTo(int X, int Y) {
			label.Location = new Point(X, Y);
		}

		#region IDisposable Members

		/// <summary>
		/// Explicit interface implementation, so callers must cast to IDisposable to reach it.
		/// </summary>
		void IDisposable.Dispose() {
			GameUI3D.ActiveGUI.Remove(label);
			label.Dispose();
			label = null;
		}

		#endregion

		private void label_MouseEnter(object sender, System.Windows.Forms.MouseEventArgs e) {
			hover = true;
		}

		private void label_MouseLeave(object sender, System.Windows.Forms.MouseEventArgs e) {
			hover = false;
		}

	}
}
