using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Overrides the Label control to work similar to Internet Explorer 6.0 
	/// Scrolling Marquee Text.
	/// </summary>
	public class ScrollingLabel : Label
	{
		private int _speed = 100;
		private int _startDelay = 5000;
		private bool _pauseWhenMouseOver = true;
		private int _currentPosition = 0;
		private bool _mouseDown = false;
		private bool _mouseOver = false;
		private Timer _timer = null;
		private Bitmap _textCache = null;

		/// <summary>
		/// Initializes the new instance.
		/// </summary>
		public ScrollingLabel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer
				| ControlStyles.ResizeRedraw
				| ControlStyles.SupportsTransparentBackColor
				| ControlStyles.UserPaint
				, true);
		}

		/// <summary>
		/// Cleans up the cached text image.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && _textCache!=null)
			{
				_textCache.Dispose();
				_textCache = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or Sets the number of milliseconds the each movement during 
		/// the scrolling should last.
		/// </summary>
		[DefaultValue(100), Category("Apearance"), Description("Speed to scroll the text.")]
		public int Speed
		{
			get{return this._speed;}
			set{this._speed = value;}
		}

		/// <summary>
		/// Gets or sets the amount of time to delay to wait to start scrolling.
		/// </summary>
		[DefaultValue(5000), Category("Apearance"), Description("Time in milliseconds to delay before starting to scroll.")]
		public int StartDelay
		{
			get{return _startDelay;}
			set{_startDelay = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating if the scrolling should take a break while the mouse is over 
		/// the label.
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("indicates if the scrolling should pause when the mouse is over the text.")]
		public bool PauseWhenMouseOver
		{
			get { return _pauseWhenMouseOver; }
			set{ _pauseWhenMouseOver = value; }
		}


		/// <summary>
		/// initializes and starts the scroll timer that scrolls the text.
		/// </summary>
		protected override void OnCreateControl(){
			base.OnCreateControl ();

			// The timer is created here rather than in the constructor, so EnableTimer must not
			// run before the handle exists.
			_timer = new Timer();
			_timer.Interval = _startDelay;
			_timer.Tick += new EventHandler(_timer_Tick);

			EnableTimer(true);
		}

		/// <summary>
		/// treats the gathering and caching of the text if enabling, and
		/// stops/starts the timer accordingly.
		/// </summary>
		/// <param name="enable">should the timer be started?</param>
		private void EnableTimer(bool enable)
		{
			// The timer is stopped first, so every early return leaves it disabled.
			_timer.Enabled = false;
			if(enable)
			{
				// A cache shorter than the control means there is nothing to scroll, so the timer
				// stays off and the text rests at the top.
				if(_textCache != null && _textCache.Height < this.Height)
				{
					this._currentPosition = 0;
					return;
				}
				// The timer never runs in the designer, so the design surface stays static.
				if(Site==null || !Site.DesignMode)
				{
					_timer.Enabled = true;
				}
				else
					_timer.Enabled = false;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			_mouseOver = true;
			if(_pauseWhenMouseOver)
				EnableTimer(false);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			_mouseOver = false;
			if(_pauseWhenMouseOver)
				EnableTimer(true);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			_mouseDown = true;

			EnableTimer(true);
			this.Capture = true;
			// Forces an immediate tick so a press advances the text without waiting for the
			// current interval.
			_timer_Tick(_timer,EventArgs.Empty);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			_mouseDown = false;
			if(_pauseWhenMouseOver && _mouseOver)
				EnableTimer(false);
			this.Capture=false;
		}

		private void _timer_Tick(object sender, EventArgs e){
			// Holding the mouse divides the interval by ten, so a Speed of 100 gives 10 ms ticks
			// while pressed. A Speed under 10 gives an interval of zero while pressed, which a
			// WinForms Timer rejects.
			_timer.Interval = _speed / (_mouseDown ? 10 : 1);
			if(_textCache!=null)
			{
				// Each tick advances one pixel, or five while the mouse is held, so the text
				// scrolls faster while pressed.
				_currentPosition += (_mouseDown ? 5 : 1);
				// Text shorter than the control never scrolls. After the last line leaves the top,
				// the position restarts at -Height so the text enters again from the bottom.
				if(_textCache.Height < this.Height)
					_currentPosition=0;
				else
					if(_currentPosition >= _textCache.Height)
					_currentPosition = -Height;
				else
					if(_currentPosition == 0)
					_timer.Interval=_startDelay;
			}
			this.Invalidate();
		}

		/// <summary>
		/// handles the OnPaint event and paints the text according to the 
		/// current offset.
		/// </summary>
		/// <param name="pe">PaintEventArgs</param>
		protected override void OnPaint(PaintEventArgs pe)
		{
			this.OnPaintBackground(pe);
			Graphics g = pe.Graphics;
			// The cache is rebuilt only when the width changes, since the wrapped text height
			// depends on width. Text, font or color changes alone do not rebuild it.
			if(_textCache==null || _textCache.Width != this.Width)
			{
				StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
				sf.FormatFlags = StringFormatFlags.NoClip;
				SizeF s  =  g.MeasureString(base.Text,base.Font,base.Width,sf);
				if(_textCache!=null)
					_textCache.Dispose();
				// One extra pixel of height keeps the truncated measured height from cutting off
				// the last row.
				_textCache = new Bitmap(Math.Max(1,(int)s.Width),(int)s.Height+1,g);
				using(Graphics gp =Graphics.FromImage(_textCache))
				{
					using(SolidBrush sb = new SolidBrush(ForeColor))
						gp.DrawString(this.Text,this.Font,sb,new RectangleF(0,0,s.Width,s.Height),sf);
				}
			}
			
			// A negative position draws the image lower, which is how the text enters from the
			// bottom.
			g.DrawImage(_textCache,0,-_currentPosition);
		}
	}
}
