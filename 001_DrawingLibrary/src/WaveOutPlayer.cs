/*
 * Wraps one waveOut audio buffer. The constructor allocates a pinned byte array, stores a handle
 * to the player in the header's user field, and prepares the header with the device. SubmitBuffer
 * writes the header to the device. When the device reports MM_WOM_DONE, the static callback finds
 * the player through that handle and calls OnBufferDone, which sets the wait event, clears the
 * busy flag and raises the handlers. WaitForBuffer blocks on that event only while the player is
 * busy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

internal class WaveOutPlayer : IDisposable
{
	private const int MM_WOM_DONE = 0x3BD;
	
	internal EventHandler bufferDoneHandler;
	public WaveOutPlayer next = null;
	internal nint deviceHandle = IntPtr.Zero;
	internal WaveOutNative.WaveHeader header;
	internal byte[] audioBuffer;
	internal GCHandle headerHandle;
	internal GCHandle bufferHandle;
	internal bool isBusy = false;
	
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void AddBufferDoneHandler (EventHandler handler)
	{
		bufferDoneHandler += handler;
	}
	
	[MethodImpl(MethodImplOptions.Synchronized)]
	public void RemoveBufferDoneHandler (EventHandler handler)
	{
		bufferDoneHandler -= handler;
	}
	
	/// <summary>
	/// The device invokes this callback. waveHdr.dwUser carries the handle set in the constructor,
	/// so its Target is the player whose buffer finished. Exceptions are logged, not thrown back
	/// into the callback.
	/// </summary>
	internal static void OnWaveOutMessage (nint hWaveOut, int uMsg, int dwInstance, ref WaveOutNative.WaveHeader waveHdr, int dwParam2)
	{
	    if (uMsg == MM_WOM_DONE) 
	    {
	        try
	        {
	            GCHandle h = (GCHandle)waveHdr.dwUser;
	            WaveOutPlayer inst = (WaveOutPlayer)h.Target;
	            inst.OnBufferDone();
	        }
	        catch (Exception e)
	        {
	            ErrorLogger.LogException (e);
	        } 
	    }
	}
	
	internal AutoResetEvent bufferDoneEvent = new AutoResetEvent(false);
	
	public WaveOutPlayer (nint waveOutHandle, int size)
	{
		this.deviceHandle = waveOutHandle;
		
		headerHandle = GCHandle.Alloc (header, GCHandleType.Pinned);
	
		// This handle is not pinned; it only lets the callback find this object from the header.
		header.dwUser = (nint)GCHandle.Alloc (this); 
		audioBuffer = new byte[size];
		bufferHandle = GCHandle.Alloc (audioBuffer, GCHandleType.Pinned);
		header.lpData = bufferHandle.AddrOfPinnedObject();
		header.dwBufferLength = size;
		
    	MmResultChecker.CheckError (WaveOutNative.waveOutPrepareHeader(deviceHandle, ref header, Marshal.SizeOf(header)));
	}
		
	~WaveOutPlayer ()
	{
		Dispose();
	}
	
	public void Dispose()
	{
		// A non-zero lpData marks the header as prepared. Zeroing it makes a second Dispose, such
		// as from the finalizer, skip the unprepare and free.
		if (header.lpData != IntPtr.Zero)
		{
			WaveOutNative.waveOutUnprepareHeader (deviceHandle, ref header, Marshal.SizeOf(header));
			headerHandle.Free();
	        header.lpData = IntPtr.Zero;
		}
		if (header.dwUser != IntPtr.Zero)
		{
			((GCHandle)header.dwUser).Free();
			header.dwUser = IntPtr.Zero;
		}
		bufferDoneEvent.Close();			
		if (bufferHandle.IsAllocated)
		{
			bufferHandle.Free();				
		}
		GC.SuppressFinalize (this);
	}
	
	public int GetBufferSize ()
	{
		return header.dwBufferLength;
	}
	
	public nint GetBufferAddress ()
	{
		return header.lpData;
	}
	
	public bool SubmitBuffer ()
	{
		bool ret;
		lock (this)
		{
			// The event is reset before the write so that an earlier signal cannot end the next
			// wait at once.
			bufferDoneEvent.Reset();
			// waveOutWrite returns zero on success, so isBusy is set only when the device accepted
			// the buffer.
			isBusy = 0 == WaveOutNative.waveOutWrite (deviceHandle, ref header, Marshal.SizeOf (header));
			ret = isBusy;
		}
		return ret;
	}
	
	public void SignalDone()
	{
		bufferDoneEvent.Set();
	}
	
	public void WaitForBuffer()
	{
		if (isBusy)
		{
			isBusy = bufferDoneEvent.WaitOne();
		}
		else
		{
			System.Threading.Thread.Sleep (0);
		}
	}
	
	public void OnBufferDone()
	{
		bufferDoneEvent.Set();
		isBusy = false;
		if (bufferDoneHandler != null)
		{
			bufferDoneHandler (this, EventArgs.Empty);
		}
	}
	
	internal bool IsWriting()
	{
		return isBusy;
	}
}
