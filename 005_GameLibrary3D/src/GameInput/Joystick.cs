using System;
using System.Collections.Generic;
using Microsoft.DirectX.DirectInput;
using RuntimeLibrary;
using System.Windows.Forms;

namespace GameInput
{
    [KPL.Extensibility.Extension]
    public class Joystick
    {
        private const int POLL_INTERVAL = 15; // (1/60)*1000 = 16.6 ms polling interval (approx.)

        /// <summary>
        /// Each new Joystick takes the next index among attached game controllers, so the first
        /// instance gets the first device and the second gets the second.
        /// </summary>
        static int nextApplicationDeviceID = 0;

        Microsoft.DirectX.DirectInput.Device applicationDevice = null;

        /// <summary>
        /// Our Application Device ID
        /// </summary>
        private int applicationDeviceID;

        /// <summary>
        /// We store here the time of the last poll.
        /// </summary>
        private int lastPollTime;

        /// <summary>
        /// The joystcik state given by DX
        /// </summary>
        private Microsoft.DirectX.DirectInput.JoystickState state = new Microsoft.DirectX.DirectInput.JoystickState();

        /// <summary>
        /// List of all pressed buttons
        /// </summary>
        private List<int> buttons;

        /// <summary>
        /// Defines if we did our initial intialisation
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Stail 1 position data
        /// </summary>
        private JoystickValue stick1;

        /// <summary>
        /// Stick 2 position data
        /// </summary>
        private JoystickValue stick2;

        /// <summary>
        /// Point of view for this joystick
        /// </summary>
        private int pov;

        public Joystick()
        {
            // set our application device ID
            this.applicationDeviceID = nextApplicationDeviceID++;

            this.buttons = new List<int>(16);            
            this.stick1 = new JoystickValue(0, 0);
            this.stick2 = new JoystickValue(0, 0);
        }

        /// <summary>
        /// Position of stick 1 based upon X and Y
        /// </summary>
        public JoystickValue Stick1
        {
            get 
            { 
                // see if we need to poll
                this.Poll();

                return stick1;
            }
        }

        /// <summary>
        /// Position of stick 2 based upon Rx and Ry
        /// </summary>
        public JoystickValue Stick2
        {
            get 
            {
                // see if we need to poll
                this.Poll();

                return stick2;
            }
        }

        /// <summary>
        /// Current point of view
        /// </summary>
        public int PointOfView
        {
            get
            {
                // see if we need to poll
                this.Poll();

                return pov;
            }
        }

        public void ForceFeedback(bool value)
        {
            // see if we need to poll
            this.Poll();

            if (null == this.applicationDevice)
            {
                return;
            }

            try
            {
                if (value)
                {
                    // Any failure sending the command is ignored, so switching force feedback on a
                    // device without it does nothing.
                    this.applicationDevice.SendForceFeedbackCommand(ForceFeedbackCommand.SetActuatorsOn);
                }
                else
                {
                    this.applicationDevice.SendForceFeedbackCommand(ForceFeedbackCommand.StopAll);

                }
            }
            catch
            {
                return;
            }

        }


        /// <summary>
        /// Get our make and model
        /// </summary>
        public string MakeAndModel
        {
            get 
            {
                // see if we need to poll
                this.Poll();
                if (null == this.applicationDevice)
                {
                    return String.Empty;
                }

                // Poll runs first so the device is looked up before its name is read.
                return this.applicationDevice.DeviceInformation.ProductName;
            }
        }

        /// <summary>
        /// Return true if the device is connected
        /// </summary>
        public bool IsConnected
        {
            get 
            {
                // see if we need to poll
                this.Poll();

                return (null != this.applicationDevice); 
            }
        }

        /// <summary>
        /// Return the number of buttons for this joystick or 0 if not connected
        /// </summary>
        public int NumberOfButtons
        {
            get 
            {
                // see if we need to poll
                this.Poll();
                if (null == this.applicationDevice)
                {
                    return 0;
                }

                return this.applicationDevice.Caps.NumberButtons; 
            }
        }

        /// <summary>
        /// Is the button number (1 based) pressed
        /// </summary>
        /// <param name="index">button index / id</param>
        /// <returns>true if the button is currently pressed</returns>
        public bool IsButtonPressed(int index)
        {
            // see if we need to poll
            this.Poll();

            // index 1 checks stored button 0; 0 or negative indexes are never found.
            return this.buttons.Contains(index - 1);
        }

        private void Poll()
        {
            if (false == this.isInitialized)
            {
                this.InitDirectInput();
            }

            // TickCount wraps after about 49.7 days and is negative after about 24.9; the
            // difference, read unsigned, gives the elapsed milliseconds in both cases.
            if (unchecked((uint)(Environment.TickCount - this.lastPollTime)) < POLL_INTERVAL)
            {
                // Within 15 ms of the last poll the cached values are returned, so several
                // property reads in one frame cost one device poll.
                return;
            }

            this.lastPollTime = Environment.TickCount;

            this.GetData();
        }

        /// <summary>
        /// Get input data and put it in the variables
        /// </summary>
        private void GetData()
        {
            // Values are reset before the device check, so a missing device reports centred
            // sticks, no buttons and a point of view of -1.
            this.pov = -1;
            this.buttons.Clear();
            
            this.stick1 = new JoystickValue(0, 0);
            this.stick2 = new JoystickValue(0, 0);

            if (null == this.applicationDevice)
            {
                return;
            }

            try
            {
                this.applicationDevice.Poll();
            }
            catch (Exception e)
            {
                // A lost or unacquired device is acquired again and the state is read in this same
                // call; if acquiring fails, the reset values stay.
                if (e is NotAcquiredException || e is InputLostException)
                {
                    try
                    {
                        this.applicationDevice.Acquire();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    // Any other polling error reaches the caller of the property.
                    throw;
                }
            }

            try
            {
                this.state = this.applicationDevice.CurrentJoystickState;
                this.stick1 = new GameInput.JoystickValue(state.X, state.Y);
                this.stick2 = new GameInput.JoystickValue(state.Rx, state.Ry);

                byte[] ButtonBytes = state.GetButtons();
                for (int i = 0; i < ButtonBytes.Length; ++i)
                {
                    if (0 != ButtonBytes[i])
                    {
                        // Buttons are stored 0 based; IsButtonPressed subtracts 1 from its 1 based
                        // index.
                        this.buttons.Add(i);
                    }
                }
                int[] PointOfView = state.GetPointOfView();
                if (PointOfView.Length > 0)
                {
                    // -1 means the hat is centred.
                    if (-1 == PointOfView[0])
                    {
                        this.pov = -1;
                    }
                    else
                    {
                        // DirectInput gives hundredths of a degree, so 9000 becomes 90.
                        this.pov = PointOfView[0] / 100;
                    }
                }
            }
            catch
            {
                // just eat this
            }
        }

        private bool InitDirectInput()
        {
            // Set first so a missing device is looked up only once; a controller plugged in later
            // is not found by this instance.
            this.isInitialized = true;

            // Enumerate all the attached joysticks 
            int deviceID = 0;
            foreach (DeviceInstance di in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
            {
                // Only attached devices are counted, so which device an index maps to depends on
                // what is plugged in at first use.
                if (deviceID == this.applicationDeviceID)
                {
                    // Create the device
                    this.applicationDevice = new Microsoft.DirectX.DirectInput.Device(di.InstanceGuid);
                    break;
                }

                deviceID++;
            }

            if (null == this.applicationDevice)
            {
                return false;
            }

            // Tell DirectInput the data format 
            // (Primary joystick)
            applicationDevice.SetDataFormat(DeviceDataFormat.Joystick);

            // Set the cooperative level 
            IntPtr Handle = ProgramWindow.Instance.Handle;
            // Exclusive access lets force feedback commands be sent; Background keeps input
            // working when the window lacks focus.
            applicationDevice.SetCooperativeLevel(Handle, CooperativeLevelFlags.Exclusive
                                                        | CooperativeLevelFlags.Background);

            // Enumerate the joystick objects. The call to ApplicationDevice.Objects
            // enumerates all possible objects the joystick supports--including 
            // axes, buttons, ...
            foreach (DeviceObjectInstance doi in this.applicationDevice.Objects)
            {
                // ObjectId carries type flags in its bits, so masking with Axis picks out every
                // axis object.
                if (0 != (doi.ObjectId & (int)DeviceObjectTypeFlags.Axis))
                {
                    // The call to ApplicationDevice.Properties.SetRange 
                    // sets the range for every axis to (-100, +100).
                    this.applicationDevice.Properties.SetRange(ParameterHow.ById, doi.ObjectId, new InputRange(-100, 100));
                }
            }

            return true;
        }
    }
}
