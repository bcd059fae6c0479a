/// <summary>
/// Holds one animation step, a zero-based frame index and a display time in milliseconds,
/// defaulting to frame 0 for 250; Copy returns a new instance with the same values.
/// </summary>
internal class KeyFrame
{
	internal int frameIndex;
	internal int displayTime;
	
	public KeyFrame ()
	{
		frameIndex = 0;
		displayTime = 250;
	}
	
	public KeyFrame (int FrameIndex, int DisplayTime)
	{
		frameIndex = FrameIndex;
		displayTime = DisplayTime;
	}
	
	public int GetFrameIndex ()
	{
		return frameIndex;
	}
	
	public void SetFrameIndex (int value)
	{
		frameIndex = value;
	}
	
	public int GetDisplayTime ()
	{
		return displayTime;
	}
	
	public void SetDisplayTime (int value)
	{
		displayTime = value;
	}

	public KeyFrame Copy ()
	{
		return new KeyFrame (this.frameIndex, this.displayTime);
	}
}
