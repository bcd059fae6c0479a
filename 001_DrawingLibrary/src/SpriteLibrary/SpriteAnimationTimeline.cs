using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using KPL.Extensibility;

namespace SpriteLibrary
{
	/// <summary>
	/// An ordered list of keyframes, each a zero-based image frame index and a display time in
	/// milliseconds; ActiveFrame is one-based.
	/// </summary>
	[
		NamespaceAlias("Sprites"),
		KPL.Extensibility.Extension()
	]
	public class SpriteAnimationTimeline
	{
		internal EventHandler activeFrameManuallySetHandler;
		internal List <KeyFrame> frames;
		internal bool paused;
		internal bool autoRewindEnabled;
		internal int currentFrameIndex;
		internal bool startPending;
		internal int lastTickTime;
		
		/// <summary>
		/// Occurs when the user manually sets the frame index to occur in the animation timeline
		/// </summary>
		public event EventHandler ActiveFrameManuallySet
		{
			// Synchronized accessors lock the instance while changing the handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				activeFrameManuallySetHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				activeFrameManuallySetHandler -= value;
			}
		}
		
		public SpriteAnimationTimeline ()
		{
			frames = new List <KeyFrame>();
			autoRewindEnabled = true;
			currentFrameIndex = 0;
			paused = false;
			startPending = true;
		}
		
		/// <summary>
		/// Gets or sets whether the animation is paused at the current active frame
		/// </summary>
		public bool Paused
		{
			get
			{
				return paused;
			}
			set
			{
				// Resetting the timer and startPending makes the next AdvanceFrame report a redraw
				// without moving, and the current frame then gets its full display time from now.
				paused = value;
				lastTickTime = Environment.TickCount;
				startPending = true;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the animation frames will start again from the first frame if the last frame in the animation timeline is reached
		/// </summary>
		public bool AutoRewind
		{
			get
			{
				return autoRewindEnabled;
			}
			set
			{
				autoRewindEnabled = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the image frame to be displayed (Automatically changes paused to true to stop the animation)
		/// </summary>
		public int ActiveFrame
		{
			get
			{
				return currentFrameIndex + 1;
			}
			set
			{
				// ActiveFrame 3 is stored as index 2. Setting it also pauses the animation and
				// raises ActiveFrameManuallySet.
				currentFrameIndex = value - 1;
				lastTickTime = Environment.TickCount;
				startPending = true;
				paused = true;
				
				if (activeFrameManuallySetHandler != null)
				{
					activeFrameManuallySetHandler (this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the total number of frames included in the animation timeline
		/// </summary>
		public int FrameCount
		{
			get
			{
				return frames.Count;
			}
		}

		internal List <KeyFrame> GetFrames ()
		{
			return frames;
		}
		
		/// <summary>
		/// Called per tick; returns true when the frame should be drawn. An index not found among
		/// the keyframes falls back to the first keyframe, unless the timeline is paused: a frame
		/// set by hand stays until an animation plays.
		/// </summary>
		internal bool AdvanceFrame ()
		{
			if (frames.Count == 0)
			{
				return false;
			}
			
			if (startPending)
			{
				startPending = false;
				return true;
			}
			
			KeyFrame frame = null;
			int index = 0;
			for (int a = 0; a < frames.Count; a++)
			{
				if (frames[a].GetFrameIndex() == currentFrameIndex)
				{
					frame = frames[a];
					index = a;
					break;
				}
			}
			
			if (frame == null)
			{
				if (paused)
				{
					return false;
				}
				
				frame = frames[0];
				index = 0;
				
				currentFrameIndex = frame.GetFrameIndex();
			}
			
			// A lastTickTime of 0 means the timer has not started: the time is recorded and nothing
			// is drawn this tick.
			if (lastTickTime != 0)
			{
				if (Environment.TickCount - lastTickTime < frame.GetDisplayTime())
				{
					return false;
				}
			}
			else
			{
				lastTickTime = Environment.TickCount;
				return false;
			}
			
			lastTickTime = Environment.TickCount;
			
			// When paused the frame stays, but true is still returned once its display time has
			// passed. At the last keyframe without auto-rewind the index stays put.
			if (!paused)
			{
				if (index < frames.Count - 1)
				{
					index++;
				}
				else if (autoRewindEnabled)
				{
					index = 0;
				}
			}
			
			currentFrameIndex = frames[index].GetFrameIndex();
			
			return true;
		}
		
		/// <summary>
		/// Clears all animation frames and resets the autorewind option
		/// </summary>
		public void Clear ()
		{
			frames.Clear();
			currentFrameIndex = 0;
			autoRewindEnabled = true;
		}
		
		/// <summary>
		/// Sets the animation back to first frame in the animation order.
		/// </summary>
		public void Rewind ()
		{
			if (frames.Count > 0)
			{
				currentFrameIndex = frames[0].GetFrameIndex();
			}
			else
			{
				currentFrameIndex = 0;
			}
			startPending = true;
		}
		
		/// <summary>
		/// Adds an animation frame to the sprite animation timeline indicated by the one-based index at the indicated display time in milliseconds.
		/// </summary>
		public void AddKeyFrame (int FrameIndex, int DisplayTime)
		{
			if (FrameIndex < 1)
			{
				throw new Exception (ResourceStrings.GetFormattedMessage ("SpriteAnimationTimeline", "InvalidFrameIndex", "Parameter FrameIndex must be greater than or equal to {0}", new object[] { 1 }));
			}
			
			// Stored zero-based. The first keyframe added is made active through ActiveFrame,
			// which also pauses the timeline and raises the event.
			KeyFrame newFrame = new KeyFrame (FrameIndex - 1, DisplayTime);
			frames.Add (newFrame);
			
			if (frames.Count == 1)
			{
				ActiveFrame = FrameIndex;
			}
		}
		
		/// <summary>
		/// Returns a duplicate SpriteAnimationTimeline object of the current one
		/// </summary>
		public SpriteAnimationTimeline Clone ()
		{
			// Copies auto-rewind, current index and frame list only; paused, start and timer state
			// begin fresh. The KeyFrame objects are shared, not copied.
			SpriteAnimationTimeline newTimeline = new SpriteAnimationTimeline ();
			
			newTimeline.autoRewindEnabled = autoRewindEnabled;
			newTimeline.currentFrameIndex = currentFrameIndex;
			newTimeline.frames = new List <KeyFrame> (frames);

			return newTimeline;
		}
		
		internal static SpriteAnimationTimeline CreateFromDurations (int[] Timeline)
		{
			SpriteAnimationTimeline animationTimeline = new SpriteAnimationTimeline ();
			for (int a=0; a < Timeline.Length; a++)
			{
				animationTimeline.AddKeyFrame (a+1, Timeline[a]);
			}
			
			return animationTimeline;
		}
		
		/// <summary>
		/// Each array value is a display time: {200, 300} gives frame 1 for 200 ms and frame 2 for
		/// 300 ms. Lower bounds other than 0 are accepted.
		/// </summary>
		public static explicit operator SpriteAnimationTimeline ([ArrayTypeAlias("Integer")] Array timeline)
		{
			if (timeline.Rank != 1)
			{
				throw new Exception (ResourceStrings.GetFormattedMessage ("SpriteAnimationTimeline", "InvalidType", "You must use a single-dimensional Integer array for AnimationTimeline", new object[0]));
			}
			
			int[] values = new int[timeline.Length];
			int index = 0;
			for (int a = timeline.GetLowerBound (0); a <= timeline.GetUpperBound (0); a++)
			{
				object val = timeline.GetValue (a);
				if (!(val is int))
				{
					throw new Exception (ResourceStrings.GetFormattedMessage ("SpriteAnimationTimeline", "InvalidType", "You must use a single-dimensional Integer array for AnimationTimeline", new object[0]));
				}
				values[index++] = (int)val;
			}
			
			return SpriteAnimationTimeline.CreateFromDurations (values);
		}
		
		[
			HiddenMember()
		]
		public Array items
		{
			get
			{
				// Bounds start at 1 in both dimensions: column 1 holds the one-based frame, column
				// 2 its time in ms.
				Array arr = Array.CreateInstance (typeof (int), new int[] { FrameCount, 2 }, new int[] { 1, 1 });
				for (int a = 0; a < frames.Count; a++)
				{
					arr.SetValue (frames[a].GetFrameIndex() + 1, a+1, 1);
					arr.SetValue (frames[a].GetDisplayTime(), a+1, 2);
				}
				
				return arr;
			}
		}
	}
}
