/*
 * Exposes the console pane of the program window as static calls and properties, and each one
 * forwards to a single shared control captured when the type is first used. Setters check or
 * translate their input before forwarding. Alignment names map to HorizontalAlignment, color
 * indices go through Constants.Colors, font sizes must lie between 8 and 72, and font names must
 * match an installed family. Every write and read makes the console visible first, so output and
 * prompts appear even if the program never shows the console. Many operations come in two forms: a
 * method form marked protected and a property or shorter method form marked public.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using KPL.Extensibility;

namespace ConsoleLibrary {
	
	[Extension(true), NamespaceAlias("Console")]
	public class Console {
		
		/// <summary>
		/// Every member uses this control. It is assigned once in the static constructor, so
		/// nothing here works until the program window exists.
		/// </summary>
		internal static KPL.Core.Libraries.Graphics_Shell.ConsoleControl ConsoleView;

		/// <summary>
		/// Runs once, before the first member access. The window instance must be ensured before
		/// its Console can be read, and Initialize runs before any forwarding call reaches the
		/// control.
		/// </summary>
		static Console () {
			RuntimeLibrary.ProgramWindow.EnsureInstance();
			ConsoleView = RuntimeLibrary.ProgramWindow.Instance.Console;
			ConsoleView.Initialize();
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void MaximizeConsole () {
			// Goes through the window's MaximizeControl, unlike the public Maximize, which assigns
			// a size directly.
			RuntimeLibrary.ProgramWindow.Instance.MaximizeControl(ConsoleView);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleHangingIndent (int Indent) {
			ConsoleView.SetHangingIndent(Indent);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleIndent (int Indent) {
			ConsoleView.SetTextIndent(Indent);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleBulletMode (bool IsBulletModeOn) {
			ConsoleView.SetBulletMode(IsBulletModeOn);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleTextAlignment (string Alignment) {
			// Matching is case-insensitive through ToLower, and "middle" is accepted for center.
			// Any other string, such as "top", throws and leaves the alignment unchanged. A null
			// Alignment fails at ToLower.
			switch (Alignment.ToLower()) {
				case "left":   	ConsoleView.SetTextAlignment(HorizontalAlignment.Left); break;
				case "right":  	ConsoleView.SetTextAlignment(HorizontalAlignment.Right); break;
				case "middle":
				case "center":  ConsoleView.SetTextAlignment(HorizontalAlignment.Center); break;
				default: throw new Exception("You must specify \"Left\", \"Right\", or \"Center\"");
			}
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleBackgroundColor (int Color) {
			// Color is an index, not a Color; MapIndexToColor turns it into the value the control
			// takes.
			ConsoleView.SetBackgroundColor(Constants.Colors.MapIndexToColor(Color));
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleFontColor (int Color) {
			ConsoleView.SetFontColor(Constants.Colors.MapIndexToColor(Color));
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleFontStyle (bool Bold, bool Italic, bool Underline) {
			ConsoleView.SetFontStyle(Bold, Italic, Underline);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleFontSize (double FontSize) {
			// Ensure font size is between 8 and 72
			if (FontSize < 8 || FontSize > 72) {
				// Both bounds are inclusive, so 8 and 72 pass while 7.9 or 72.5 throw before the
				// control is touched. The message comes from ResourceStrings, whose format
				// argument is filled with 8 and 72.
				throw new Exception(
					ResourceStrings.GetFormattedMessage("Console", "InvalidFontSize"
					, "Please use a font size between {0} and {1}", new object[] { 8, 72 })
				);
			}

			ConsoleView.SetFontSize(FontSize);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleFont (string FontName, double FontSize) {
			// Ensure font size is between 8 and 72
			if (FontSize < 8 || FontSize > 72) {
				throw new Exception(
					ResourceStrings.GetFormattedMessage("Console", "InvalidFontSize"
					, "Please use a font size between {0} and {1}", new object[] { 8, 72 })
				);
			}

			// Size is checked before the name, so an out-of-range size throws even for an unknown
			// font. The scan compares lowercased names, so "arial" matches "Arial", but the Font
			// is built from the caller's spelling.
			bool fontFound = false;

			System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
			foreach (System.Drawing.FontFamily font in fonts.Families) {
				if (font.Name.ToLower() == FontName.ToLower()) {
					fontFound = true;
					break;
				}
			}

			if (!fontFound) {
				throw new Exception(
					ResourceStrings.GetFormattedMessage("Console", "FontNotFound"
					, "Could not find the font \"{0}\".  It does not appear to be installed."
					, new object[] { FontName })
				);
			}

			else {
				Font fontToUse = new Font(FontName, (float)FontSize);
				ConsoleView.SetFont(fontToUse);
				// Only a visible console is repainted at once.
				if (ConsoleView.Visible) {
					ConsoleView.Refresh();
				}
			}
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void ShowConsole () {
			// Does nothing if the console is already visible, which keeps repeated calls from
			// every write cheap. Otherwise it maximizes the control, shows it and brings it in
			// front of sibling controls, then repaints the window.
			if (!ConsoleView.Visible) {
				RuntimeLibrary.ProgramWindow.Instance.MaximizeControl(ConsoleView);
				ConsoleView.Visible = true;
				ConsoleView.BringToFront();
				RuntimeLibrary.ProgramWindow.Instance.Refresh();
			}
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void SetConsoleHeight (int ConsoleHeight) {
			// Docking to the bottom replaces the maximized layout. Heights under 50 are raised, so
			// 20, 0 or a negative value all become 50.
			ConsoleView.Dock = DockStyle.Bottom;
			ConsoleView.Height = System.Math.Max(50, ConsoleHeight);
			RuntimeLibrary.ProgramWindow.Instance.Refresh();
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void HideConsole () {
			// Failures while hiding are logged, not thrown to the caller. The control is sent back
			// before it is hidden, and focus is handed to the program window.
			try {
				if (ConsoleView.Visible) {
					ConsoleView.SendToBack();
					ConsoleView.Visible = false;
					RuntimeLibrary.ProgramWindow.Instance.Focus();
					RuntimeLibrary.ProgramWindow.Instance.Refresh();
				}
			}
			catch (Exception ex) {
				ErrorLogger.LogException(ex);
			}
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void ClearConsole () {
			// Clearing does not change visibility.
			ConsoleView.Clear();
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void ConsoleWrite (string Message) {
			// Automatically display the console when any values are written
			ShowConsole();
			ConsoleView.Write(Message);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static void ConsoleWriteLine (string Message) {
			// Automatically display the console when any values are written
			ShowConsole();
			ConsoleView.WriteLine(Message);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static string ConsoleReadKey () {
			ShowConsole();
			// The key comes back as a string, not a char; showing first matches the write methods.
			return ConsoleView.ReadChar(false);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static string ConsoleReadLine (string Prompt, bool EchoToConsole) {
			ShowConsole();
			// EchoToConsole is passed through; the public read methods always pass false.
			return ConsoleView.ReadLine(Prompt, EchoToConsole);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static double ConsoleReadDecimal (string Prompt, bool EchoToConsole) {
			ShowConsole();
			return ConsoleView.ReadDecimal(Prompt, EchoToConsole);
		}

		[MemberVisibility(MemberScope.Protected)]
		public static int ConsoleReadInt (string Prompt, bool EchoToConsole) {
			ShowConsole();
			return ConsoleView.ReadInt(Prompt, EchoToConsole);
		}

		[MemberVisibility(MemberScope.Public)]
		public static int HangingIndent {
			get {
				// The public properties forward the same values without checking, except FontSize
				// and FontName.
				return ConsoleView.GetHangingIndent();
			}
			set {
				ConsoleView.SetHangingIndent(value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static int Indent {
			get {
				return ConsoleView.GetTextIndent();
			}
			set {
				ConsoleView.SetTextIndent(value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static bool BulletMode {
			get {
				return ConsoleView.GetBulletMode();
			}
			set {
				ConsoleView.SetBulletMode(value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static string TextAlignment {
			get {
				// Any value other than the three known alignments reads back as Left, so the
				// getter only returns names that the setter accepts.
				switch (ConsoleView.GetTextAlignment()) {
					case HorizontalAlignment.Left:		return "Left";
					case HorizontalAlignment.Center:	return "Center";
					case HorizontalAlignment.Right:		return "Right";
					default:						return "Left";
				}
			}
			set {
				// Same mapping as SetConsoleTextAlignment; only the error text differs.
				switch (value.ToLower()) {
					case "left":   	ConsoleView.SetTextAlignment(HorizontalAlignment.Left); break;
					case "right":  	ConsoleView.SetTextAlignment(HorizontalAlignment.Right); break;
					case "middle":
					case "center":  ConsoleView.SetTextAlignment(HorizontalAlignment.Center); break;
					default: throw new Exception("You must specify Left, Right, or Center");
				}
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static int BackgroundColor {
			get {
				// Reads turn the control's current Color back into an index with IndexOf, the
				// lookup paired with MapIndexToColor in the setter.
				return Constants.Colors.IndexOf(ConsoleView.GetBackgroundColor());
			}
			set {
				ConsoleView.SetBackgroundColor(Constants.Colors.MapIndexToColor(value));
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static int FontColor {
			get {
				return Constants.Colors.IndexOf(ConsoleView.GetFontColor());
			}
			set {
				ConsoleView.SetFontColor(Constants.Colors.MapIndexToColor(value));
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static double FontSize {
			get {
				// The getter reports the control's size as is; the setter below enforces the same
				// 8 to 72 range.
				return ConsoleView.GetFontSize();
			}
			set {
				// Ensure font size is between 8 and 72
				if (value < 8 || value > 72) {
					throw new Exception(
						ResourceStrings.GetFormattedMessage("Console", "InvalidFontSize"
						, "Please use a font size between {0} and {1}", new object[] { 8, 72 })
					);
				}

				ConsoleView.SetFontSize(value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static bool Bold {
			get {
				// Each style flag is read and written on its own through the FontStyle overloads,
				// unlike SetConsoleFontStyle, which sets three flags at once. Strikeout is only
				// reachable through these properties.
				return ConsoleView.GetFontStyle(FontStyle.Bold);
			}
			set {
				ConsoleView.SetFontStyle(FontStyle.Bold, value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static bool Italic {
			get {
				return ConsoleView.GetFontStyle(FontStyle.Italic);
			}
			set {
				ConsoleView.SetFontStyle(FontStyle.Italic, value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static bool Underline {
			get {
				return ConsoleView.GetFontStyle(FontStyle.Underline);
			}
			set {
				ConsoleView.SetFontStyle(FontStyle.Underline, value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static bool Strikeout {
			get {
				return ConsoleView.GetFontStyle(FontStyle.Strikeout);
			}
			set {
				ConsoleView.SetFontStyle(FontStyle.Strikeout, value);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static string FontName {
			get {
				return ConsoleView.GetFont().Name;
			}
			set {
				// The current size is captured before SetFont replaces the font. The
				// case-insensitive match then adopts the installed family's own spelling, so
				// "times new roman" becomes "Times New Roman". The not-found message is a plain
				// format string, not a ResourceStrings entry.
				float oldSize = (float)ConsoleView.GetFontSize();
				bool fontFound = false;
				
				string fontName = value;

				System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
				foreach (System.Drawing.FontFamily font in fonts.Families) {
					if (string.Compare(font.Name, value, true) == 0) {
						fontName = font.Name;
						fontFound = true;
						break;
					}
				}
				
				if (!fontFound) {
					throw new Exception(
						string.Format("Could not find the font '{0}'.  It does not appear to be installed.", value)
					);
				}
				else {
					Font fontToUse = new Font(fontName, oldSize);
					ConsoleView.SetFont(fontToUse);
					if (ConsoleView.Visible) {
						ConsoleView.Refresh();
					}
				}
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static void Maximize () {
			// Sets the size straight to the window's client area instead of calling
			// MaximizeControl, and leaves any Dock setting as it is.
			ConsoleView.Size = RuntimeLibrary.ProgramWindow.Instance.ClientSize;
		}

		[MemberVisibility(MemberScope.Public)]
		public static void Show () {
			// Unlike ShowConsole, does not maximize, so a height set by SetHeight is kept.
			if (!ConsoleView.Visible) {
				ConsoleView.Visible = true;
				ConsoleView.BringToFront();
				RuntimeLibrary.ProgramWindow.Instance.Refresh();
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static void SetHeight (int ConsoleHeight) {
			ConsoleView.Dock = DockStyle.Bottom;
			// Same rule as SetConsoleHeight: bottom docking, with a minimum height of 50.
			ConsoleView.Height = System.Math.Max(50, ConsoleHeight);
			RuntimeLibrary.ProgramWindow.Instance.Refresh();
		}

		[MemberVisibility(MemberScope.Public)]
		public static void Hide () {
			try {
				// Same sequence and logging as HideConsole.
				if (ConsoleView.Visible) {
					ConsoleView.SendToBack();
					ConsoleView.Visible = false;
					RuntimeLibrary.ProgramWindow.Instance.Focus();
					RuntimeLibrary.ProgramWindow.Instance.Refresh();
				}
			}
			catch (Exception ex) {
				ErrorLogger.LogException(ex);
			}
		}

		[MemberVisibility(MemberScope.Public)]
		public static void Clear () {
			// Like ClearConsole, leaves visibility unchanged.
			ConsoleView.Clear();
		}

		[MemberVisibility(MemberScope.Public)]
		public static void Write (string Message) {
			// Automatically display the console when any values are written
			ShowConsole();
			// Write and WriteLine go through ShowConsole, which maximizes a hidden console, while
			// the Read methods below use Show, which keeps the current size.
			ConsoleView.Write(Message);
		}

		[MemberVisibility(MemberScope.Public)]
		public static void WriteLine (string Message) {
			// Automatically display the console when any values are written
			ShowConsole();
			ConsoleView.WriteLine(Message);
		}

		[MemberVisibility(MemberScope.Public)]
		public static string ReadKey () {
			// Show rather than ShowConsole, so a console sized by SetHeight keeps that height
			// while waiting for input.
			Show();
			return ConsoleView.ReadChar(false);
		}

		[MemberVisibility(MemberScope.Public)]
		public static string ReadString (string Prompt) {
			Show();
			// Echo is always off here, whereas ConsoleReadLine lets the caller choose.
			return ConsoleView.ReadLine(Prompt, false);
		}

		[MemberVisibility(MemberScope.Public)]
		public static double ReadDecimal (string Prompt) {
			Show();
			// Returns a double, the same type the protected ConsoleReadDecimal returns.
			return ConsoleView.ReadDecimal(Prompt, false);
		}

		[MemberVisibility(MemberScope.Public)]
		public static int ReadInt (string Prompt) {
			Show();
			// The int comes straight from the control's ReadInt; nothing here converts text or
			// checks a range.
			return ConsoleView.ReadInt(Prompt, false);
		}
	}
}
