namespace KPL.Debugger
{
    /// <summary>
    /// Why the debugged program is stopped. Debugger.StopReason is NotStopped while it runs, and
    /// one of the subclasses once it has stopped.
    /// </summary>
    public class StopReason
    {
        public static readonly StopReason NotStopped = new StopReason();

        protected StopReason()
        {
        }
    }

    /// <summary>
    /// A step in, over or out has reached a line of the program.
    /// </summary>
    public class StepCompleteStopReason : StopReason
    {
        public readonly DebugLocation Location;

        internal StepCompleteStopReason(DebugLocation location)
        {
            Location = location;
        }
    }

    public class BreakpointHitStopReason : StopReason
    {
        public readonly Breakpoint Breakpoint;

        internal BreakpointHitStopReason(Breakpoint breakpoint)
        {
            Breakpoint = breakpoint;
        }
    }

    /// <summary>
    /// The program threw an exception it does not catch. Location is the innermost line of the
    /// program on the stack, or null when no line of the program is on it.
    /// </summary>
    public class ExceptionThrownStopReason : StopReason
    {
        public readonly DebugLocation Location;
        public readonly string Message;

        internal ExceptionThrownStopReason(DebugLocation location, string message)
        {
            Location = location;
            Message = message;
        }
    }

    public class ProcessExitStopReason : StopReason
    {
    }

    /// <summary>
    /// Pause has stopped the program. Location is the line it is on, or null when it runs no
    /// line of the program (for example while its window waits to be closed).
    /// </summary>
    public class ProcessPausedStopReason : StopReason
    {
        public readonly DebugLocation Location;

        internal ProcessPausedStopReason(DebugLocation location)
        {
            Location = location;
        }
    }
}
