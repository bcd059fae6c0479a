// Stand-in for Managed DirectX's DirectInput (written from 005's callers): no game controller is
// ever attached, so Manager.GetDevices lists none and a Device is never opened.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.DirectX.DirectInput
{
	public enum DeviceClass { GameControl = 4 }
	public enum EnumDevicesFlags { AttachedOnly = 1 }
	public enum DeviceDataFormat { Joystick = 3 }
	[Flags] public enum CooperativeLevelFlags { Exclusive = 1, Background = 8 }
	[Flags] public enum DeviceObjectTypeFlags { Axis = 3 }
	public enum ParameterHow { ById = 1 }
	public enum ForceFeedbackCommand { StopAll = 4, SetActuatorsOn = 16 }

	public class NotAcquiredException : DirectXException
	{
		public NotAcquiredException() : base("The device is not acquired.", -2147024884) { }
	}

	public class InputLostException : DirectXException
	{
		public InputLostException() : base("Access to the device has been lost.", -2147024866) { }
	}

	public struct DeviceInstance
	{
		public Guid InstanceGuid;
		public string ProductName;
	}

	public struct DeviceObjectInstance
	{
		public int ObjectId;
	}

	public struct InputRange
	{
		public int Min, Max;

		public InputRange(int min, int max)
		{
			Min = min;
			Max = max;
		}
	}

	public struct JoystickState
	{
		public int X, Y, Rx, Ry;

		public byte[] GetButtons() { return new byte[0]; }
		public int[] GetPointOfView() { return new int[] { -1 }; }
	}

	public struct DeviceCaps
	{
		public int NumberButtons;
	}

	public class DeviceProperties
	{
		public void SetRange(ParameterHow how, int objectId, InputRange range) { }
	}

	public static class Manager
	{
		/// <summary>
		/// Always empty here, unlike DirectInput, which lists the attached game controllers, so no
		/// Device is ever made from it.
		/// </summary>
		public static IEnumerable<DeviceInstance> GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
		{
			return new List<DeviceInstance>();
		}
	}

	public class Device : IDisposable
	{
		private DeviceInstance information;

		/// <summary>
		/// Opens nothing for the given guid, unlike DirectInput, which binds to that device; the
		/// members below return empty or default data.
		/// </summary>
		public Device(Guid deviceGuid)
		{
			information.InstanceGuid = deviceGuid;
		}

		public DeviceInstance DeviceInformation { get { return information; } }
		public DeviceCaps Caps { get { return new DeviceCaps(); } }
		public IEnumerable<DeviceObjectInstance> Objects { get { return new List<DeviceObjectInstance>(); } }
		public DeviceProperties Properties { get { return new DeviceProperties(); } }
		public JoystickState CurrentJoystickState { get { return new JoystickState(); } }

		public void SetDataFormat(DeviceDataFormat df) { }
		public void SetCooperativeLevel(IntPtr hwnd, CooperativeLevelFlags flags) { }
		public void Poll() { }
		public void Acquire() { }
		public void SendForceFeedbackCommand(ForceFeedbackCommand command) { }
		public void Dispose() { }
	}
}
