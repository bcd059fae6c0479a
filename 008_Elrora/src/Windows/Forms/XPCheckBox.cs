/*
 * Draws a check box with the system visual theme when one is active, and falls back to the
 * standard CheckBox painting otherwise. The mouse handlers update hover and left-button flags and
 * invalidate the control. OnPaint turns those flags into a theme state id and paints the parent
 * background, the box, the text and the focus cue through ThemeHelper. A theme-change message asks
 * ThemeHelper to drop its shared cached handles.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// XPCheckBox is a null class 'interface' for the CheckBox control, that 
	/// paints the control using the XP Themes.
	/// </summary>
	public class XPCheckBox : CheckBox, IThemedControl
	{
		/// <summary>
		/// Hover and pressed flags are read only by GetStateId. Each change calls Invalidate, so
		/// the next paint picks up the new state.
		/// </summary>
		bool _over = false;
		bool _pressed = false;
		/// <summary>
		/// Stays -1 until ThemeHelper stamps the current generation during a themed paint.
		/// </summary>
		int _themeGeneration = -1;

		/// <summary>
		/// Constructor, currently does nothing.
		/// </summary>
		public XPCheckBox()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

		int IThemedControl.ThemeGeneration {
			get {return _themeGeneration;}
			set {_themeGeneration=value;}
		}
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			_over = true;
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			_over = false;
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if(e.Button==MouseButtons.Left)
			{
				_pressed = true;
				this.Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			if(e.Button==MouseButtons.Left)
			{
				_pressed = false;
				this.Invalidate();
			}
		}

		/// <summary>
		/// private method used to determine if the mouse is over the control.
		/// </summary>
		/// <param name="e">MouseEventArgs of the move</param>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove (e);
			// Hover is re-evaluated on move only while the left button is held, so dragging out of
			// the client area clears it and dragging back in restores it. The control is
			// invalidated only when the flag changes.
			if(e.Button == MouseButtons.Left)
			{
				if(this.ClientRectangle.Contains(e.X,e.Y))
				{
					if(_over != true)
					{
						_over = true;
						this.Invalidate();
					}
				}
				else
				{
					if(_over != false)
					{
						_over = false;
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Paints the control, completely replacing the OnPaint method.
		/// </summary>
		/// <param name="e">PaintEventArgs specifying the Graphics ojbect required 
		/// for painting the textbox.</param> 
		protected override void OnPaint(PaintEventArgs e)
		{
			if(ThemeHelper.ThemesAvailable)
			{
				ThemeHelper.PaintParentBackground(Handle,e.Graphics,this.ClientRectangle);

				int stateId = GetStateId();
				// The glyph is a 14-pixel square centred vertically. For a Height of 23 the offset
				// is (23-14)/2 = 4, and the text starts at x = 18, two pixels past the box.
				int yoffset = ((this.Height-14)/2);
	
				System.Drawing.StringFormat sf = System.Drawing.StringFormat.GenericTypographic;
				sf.HotkeyPrefix = this.ShowKeyboardCues ? System.Drawing.Text.HotkeyPrefix.Show: System.Drawing.Text.HotkeyPrefix.Hide;
				Size size = Size.Ceiling(e.Graphics.MeasureString(this.Text,this.Font,this.Width,sf));

				ThemeHelper.PaintBackground(this,e.Graphics,"Button",3,stateId,new System.Drawing.Rectangle(0,yoffset,14,14),base.ClientRectangle);

				Color forecolor = this.ForeColor;
				// When the control is disabled, the text color comes from the theme instead of
				// ForeColor. If that lookup fails, the brush gets whatever GetThemeColor returns
				// on failure.
				if(!Enabled)
					forecolor = ThemeHelper.GetThemeColor(this,e.Graphics,"Button",3,stateId,3803);

				using(System.Drawing.SolidBrush sb = new SolidBrush(forecolor))
				{
					e.Graphics.DrawString(this.Text,this.Font,sb,2+14+2f,yoffset,sf);
				}

				// The focus rectangle takes the measured text size at the text origin. It is drawn
				// only while the control is focused and focus cues are shown.
				if(this.Focused && this.ShowFocusCues)
				{
					System.Windows.Forms.ControlPaint.DrawFocusRectangle(e.Graphics,new Rectangle(2+14+2,yoffset,size.Width,size.Height));
				}


			}
			else
				base.OnPaint (e);
		}

		/// <summary>
		/// Calculates the state ID for the theme type to draw.
		/// </summary>
		/// <returns>state id int.</returns>
		private int GetStateId()
		{
			// Each check state has its own base id: Unchecked 1, Checked 5, Indeterminate 9. Hover
			// and pressed each add 1, and disabled gives base plus 3. For example, Checked,
			// enabled, hovered and pressed gives 5 + 1 + 1 = 7.
			switch(this.CheckState){
				case (CheckState.Checked):
					if(this.Enabled)
						if(this._over)
							if(!this._pressed)
								return 6;
							else
								return 7;
						else
							if(!this._pressed)
								return 5;
							else
								return 6;
					else
						return 8;
				case (CheckState.Unchecked):
					if(this.Enabled)
						if(this._over)
							if(!this._pressed)
								return 2;
							else
								return 3;
						else
							if(!this._pressed)
								return 1;
							else
								return 2;
					else
						return 4;
				case (CheckState.Indeterminate):
					if(this.Enabled)
						if(this._over)
							if(!this._pressed)
								return 10;
							else
								return 11;
						else
							if(!this._pressed)
								return 9;
							else
								return 10;
					else
						return 12;
				// The three CheckState values are handled above, so 0 is returned only for any
				// other value.
				default :
					return 0;
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch(m.Msg) {
				// Passes this control's generation stamp, so a theme change reloads the shared
				// cache only if this control last painted with the current generation.
				case WinStructures.WM_THEMECHANGED:
					ThemeHelper.ReloadThemes(((IThemedControl)this).ThemeGeneration);
					break;
			}
			base.WndProc (ref m);
		}
	}
}
