/// <summary>
/// Delegate that receives a MouseHookEventArgs. The namespace defines that struct, a two-value key
/// state, and mouse event kinds whose values use the Windows mouse message codes.
/// </summary>
internal delegate void MouseHookHandler(KPL.Core.Libraries.MouseHookEventArgs e);

namespace KPL.Core.Libraries
{
    /// <summary>
    /// Pairs the event kind with its hook structure as public mutable fields.
    /// </summary>
    public struct MouseHookEventArgs
    {
        public MouseEventType eventType;
        public MouseHookStruct eventData;
    }

    public enum KeyState
    {
        KeyDown = 1,
        KeyUp = 0,
    }

    public enum MouseEventType
    {
        LeftButtonDown = 0x201,
        LeftButtonUp = 0x202,
        Move = 0x200,
        MouseWheel = 0x20A,
        RightButtonDown = 0x204,
        RightButtonUp = 0x205,
        WheelDown = 0x207,
        WheelUp = 0x208,
        XButtonDown = 0x20B,
        XButtonUp = 0x20C,
    }
}
