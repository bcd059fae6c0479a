// Stand-in for Managed DirectX's GraphicsStream and DirectXException (written from 005's callers):
// a locked buffer pins its whole array, so InternalDataPointer reaches all of its data.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	public class GraphicsStream : IDisposable
	{
		private GCHandle handle;
		private int offset;

		internal GraphicsStream(byte[] data, int offsetInBytes)
		{
			handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			offset = offsetInBytes;
		}

		public unsafe void* InternalDataPointer
		{
			get { return (byte*)handle.AddrOfPinnedObject() + offset; }
		}

		public void Dispose()
		{
			if (handle.IsAllocated) handle.Free();
		}
	}

	public class DirectXException : Exception
	{
		private int errorCode;

		public DirectXException(string message, int code) : base(message)
		{
			errorCode = code;
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}

		public string ErrorString
		{
			get { return Message; }
		}
	}
}
