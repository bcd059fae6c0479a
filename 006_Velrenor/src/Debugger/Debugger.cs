using System;
using System.Collections.Generic;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Threading;
using Mono.Cecil;
using Mono.Debugger.Soft;

namespace KPL.Debugger
{
    /// <summary>
    /// Runs a compiled KPL program as `mono program.exe` under Mono's soft debugger. The IDE
    /// calls it from one thread; a pump thread takes the program's events and sets StopReason
    /// under lock(this), the lock the IDE takes to read and act on it.
    /// </summary>
    public class Debugger : IDisposable
    {
        public delegate void LogMessageHandler(string Text);

        /// <summary>
        /// The program's standard output and error, line by line (raised on reader threads).
        /// </summary>
        public event LogMessageHandler LogMessage;

        private VirtualMachine vm;
        private string executable;
        private TypeLoadEventRequest typeLoadRequest;
        // Known once the program's first type has loaded.
        private AssemblyMirror program;
        private string sourceFile;
        private string[] sourceLines;
        // For each line of the source, the first location of each method with code on it.
        private Dictionary<int, List<Location>> lineLocations = new Dictionary<int, List<Location>>();
        private Dictionary<int, Breakpoint> breakpoints = new Dictionary<int, Breakpoint>();
        private StepEventRequest step;
        // The thread of the last stop, which steps and locals are about.
        private ThreadMirror thread;
        // How often the program has been suspended (by events or Pause) and not yet resumed.
        private int suspensions;
        private volatile StopReason stopReason = StopReason.NotStopped;
        private volatile bool running;
        private ManualResetEvent started = new ManualResetEvent(false);

        public bool IsRunning
        {
            get { return running; }
        }

        public StopReason StopReason
        {
            get { return stopReason; }
        }

        /// <summary>
        /// Launches the program; it is held before its first line until WaitForStartup returns
        /// and Continue is called.
        /// </summary>
        public void StartExecutable(string exe, string workingDirectory)
        {
            executable = Path.GetFullPath(exe);
            // Launch adds the debugger agent's options in front of the arguments, so the runtime
            // must be the file started.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + executable + "\"");
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // With the default (preemptive) suspend, Suspend waits for ever on a program in a
            // loop that calls nothing; hybrid suspend puts safepoints in loops.
            info.EnvironmentVariables["MONO_THREADS_SUSPEND"] = "hybrid";
            vm = VirtualMachineManager.Launch(info, new LaunchOptions());
            running = true;

            typeLoadRequest = vm.CreateTypeLoadRequest();
            typeLoadRequest.Enable();
            vm.EnableEvents(EventType.VMDeath, EventType.VMDisconnect, EventType.UserBreak);
            // Only exceptions that the program does not catch stop it.
            vm.CreateExceptionRequest(null, false, true).Enable();

            Forward(vm.StandardOutput);
            Forward(vm.StandardError);
            Thread pump = new Thread(Pump);
            pump.IsBackground = true;
            pump.Start();
        }

        /// <summary>
        /// Waits until the program's own code has loaded (or the program has ended), so that
        /// breakpoints can be set.
        /// </summary>
        public void WaitForStartup()
        {
            started.WaitOne();
        }

        /// <summary>
        /// Sets a breakpoint on a 1-based line, also while the program runs; null when the line
        /// has no code.
        /// </summary>
        public Breakpoint CreateBreakpoint(int line)
        {
            List<Location> locations;
            if (program == null || !lineLocations.TryGetValue(line, out locations))
                return null;
            // The pump looks the breakpoints up.
            lock (this)
            {
                Breakpoint breakpoint;
                if (!breakpoints.TryGetValue(line, out breakpoint))
                {
                    breakpoint = new Breakpoint(MakeLocation(locations[0]));
                    foreach (Location location in locations)
                        breakpoint.Requests.Add(vm.SetBreakpoint(location.Method, location.ILOffset));
                    breakpoints[line] = breakpoint;
                }
                return breakpoint;
            }
        }

        public void ClearBreakpoint(int line)
        {
            lock (this)
            {
                Breakpoint breakpoint;
                if (breakpoints.TryGetValue(line, out breakpoint))
                {
                    foreach (BreakpointEventRequest request in breakpoint.Requests)
                        request.Disable();
                    breakpoints.Remove(line);
                }
            }
        }

        /// <summary>
        /// Lets the stopped program run on.
        /// </summary>
        public void Continue()
        {
            lock (this)
            {
                if (!running)
                    return;
                stopReason = StopReason.NotStopped;
                for (; suspensions > 0; suspensions--)
                    vm.Resume();
            }
        }

        public void Pause()
        {
            lock (this)
            {
                if (!running || stopReason != StopReason.NotStopped)
                    return;
                vm.Suspend();
                suspensions++;
                // The thread that runs the program's code; the program's window has a thread
                // of its own.
                thread = null;
                StackFrame frame = null;
                foreach (ThreadMirror t in vm.GetThreads())
                {
                    frame = ProgramFrame(t);
                    if (frame != null)
                    {
                        thread = t;
                        break;
                    }
                }
                stopReason = new ProcessPausedStopReason((frame == null) ? null : MakeLocation(frame.Location));
            }
        }

        // The steps only arrange the step; Continue then runs it, and StopReason turns to
        // StepComplete at the next line of the program that it reaches.
        public void StepIn()
        {
            Step(StepDepth.Into);
        }

        public void StepOver()
        {
            Step(StepDepth.Over);
        }

        public void StepOut()
        {
            Step(StepDepth.Out);
        }

        private void Step(StepDepth depth)
        {
            if (thread == null)
                return;
            step = vm.CreateStepRequest(thread);
            step.Depth = depth;
            step.Size = StepSize.Line;
            step.AssemblyFilter = new AssemblyMirror[] { program };
            step.Enable();
        }

        /// <summary>
        /// Brings the program's window to the front where the platform lets a debugger do so;
        /// on Linux the window manager decides, so it does nothing.
        /// </summary>
        public void ActivateApplication()
        {
        }

        /// <summary>
        /// Me (in methods of objects), the parameters and the locals of the innermost method of
        /// the program on the stopped thread, read now.
        /// </summary>
        public RuntimeVariableList GetLocalVariables()
        {
            RuntimeVariableList variables = new RuntimeVariableList();
            StackFrame frame = (thread == null) ? null : ProgramFrame(thread);
            if (frame == null)
                return variables;
            if (!frame.Method.IsStatic)
                variables.Add(new RuntimeVariable("Me", "Me", frame.Method.DeclaringType, frame.GetThis()));
            LocalVariable[] locals = frame.Method.GetLocals();
            Value[] values = frame.GetValues(locals);
            for (int i = 0; i < locals.Length; i++)
            {
                // The compiler's own temporaries have no name, or one that no KPL variable can
                // have.
                string name = locals[i].Name;
                if (!string.IsNullOrEmpty(name) && (char.IsLetter(name[0]) || name[0] == '_'))
                    variables.Add(new RuntimeVariable(name, name, locals[i].Type, values[i]));
            }
            return variables;
        }

        /// <summary>
        /// Ends the program if it still runs.
        /// </summary>
        public void Dispose()
        {
            if (vm == null)
                return;
            running = false;
            try
            {
                vm.Exit(0);
            }
            catch (Exception)
            {
                // The program has already gone.
            }
            try
            {
                if (!vm.Process.WaitForExit(3000))
                    vm.Process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Deletes the executable and its debug symbols (.mdb).
        /// </summary>
        public void DeleteExecutable()
        {
            File.Delete(executable);
            File.Delete(executable + ".mdb");
        }

        private void Forward(StreamReader reader)
        {
            Thread forward = new Thread(delegate()
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (LogMessage != null)
                        LogMessage(line);
                }
            });
            forward.IsBackground = true;
            forward.Start();
        }

        private void Pump()
        {
            try
            {
                while (running)
                {
                    EventSet events = vm.GetNextEventSet();
                    lock (this)
                    {
                        if (events.SuspendPolicy != SuspendPolicy.None)
                            suspensions++;
                        if (!Handle(events) && suspensions > 0)
                        {
                            suspensions--;
                            vm.Resume();
                        }
                    }
                }
            }
            catch (VMDisconnectedException)
            {
            }
            Exited();
        }

        /// <summary>
        /// Acts on the events of one set; true when the program is to stay stopped.
        /// </summary>
        private bool Handle(EventSet events)
        {
            bool stop = false;
            foreach (Event e in events.Events)
            {
                if (e is VMStartEvent)
                {
                    // It reports no suspension, but the program is held until resumed once.
                    suspensions++;
                }
                else if (e is TypeLoadEvent)
                {
                    stop |= TypeLoaded(((TypeLoadEvent)e).Type);
                }
                else if (e is BreakpointEvent || e is StepEvent)
                {
                    thread = e.Thread;
                    // A step that meets a breakpoint ends there, and only one step may be
                    // active on a thread.
                    if (step != null)
                    {
                        step.Disable();
                        step = null;
                    }
                    foreach (Breakpoint breakpoint in breakpoints.Values)
                    {
                        if (breakpoint.Requests.Contains(e.Request as BreakpointEventRequest))
                        {
                            stopReason = new BreakpointHitStopReason(breakpoint);
                            stop = true;
                        }
                    }
                    // A step out of the program's start method ends in code without lines,
                    // where the program simply goes on.
                    StackFrame top = thread.GetFrames()[0];
                    if (!stop && IsProgramLine(top))
                    {
                        stopReason = new StepCompleteStopReason(MakeLocation(top.Location));
                        stop = true;
                    }
                }
                else if (e is UserBreakEvent)
                {
                    thread = e.Thread;
                    StackFrame frame = ProgramFrame(thread);
                    stopReason = new ProcessPausedStopReason((frame == null) ? null : MakeLocation(frame.Location));
                    stop = true;
                }
                else if (e is ExceptionEvent)
                {
                    thread = e.Thread;
                    StackFrame frame = ProgramFrame(thread);
                    stopReason = new ExceptionThrownStopReason((frame == null) ? null : MakeLocation(frame.Location), ExceptionMessage(((ExceptionEvent)e).Exception));
                    stop = true;
                }
                else if (e is VMDeathEvent || e is VMDisconnectEvent)
                {
                    Exited();
                    return true;
                }
            }
            return stop;
        }

        /// <summary>
        /// When the program's first type loads, reads where each line's code is in all its
        /// types; the program then stays held for WaitForStartup.
        /// </summary>
        private bool TypeLoaded(TypeMirror type)
        {
            if (program != null || string.Compare(type.Assembly.Location, executable, true) != 0)
                return false;
            program = type.Assembly;
            typeLoadRequest.Disable();
            foreach (TypeDefinition definition in program.GetMetadata().MainModule.Types)
            {
                TypeMirror programType = definition.Name.StartsWith("<") ? null : program.GetType(definition.FullName);
                if (programType == null)
                    continue;
                foreach (MethodMirror method in programType.GetMethods())
                {
                    foreach (Location location in method.Locations)
                    {
                        if (location.LineNumber <= 0)
                            continue;
                        sourceFile = location.SourceFile;
                        List<Location> locations;
                        if (!lineLocations.TryGetValue(location.LineNumber, out locations))
                            lineLocations[location.LineNumber] = locations = new List<Location>();
                        // Locations come in IL order, so the first of each method is kept.
                        if (!locations.Exists(l => l.Method == method))
                            locations.Add(location);
                    }
                }
            }
            sourceLines = (sourceFile != null && File.Exists(sourceFile)) ? File.ReadAllLines(sourceFile) : new string[0];
            started.Set();
            return true;
        }

        private void Exited()
        {
            running = false;
            stopReason = new ProcessExitStopReason();
            started.Set();
        }

        /// <summary>
        /// The innermost frame of the thread that is on a line of the program, or null.
        /// </summary>
        private StackFrame ProgramFrame(ThreadMirror t)
        {
            foreach (StackFrame frame in t.GetFrames())
            {
                if (IsProgramLine(frame))
                    return frame;
            }
            return null;
        }

        private bool IsProgramLine(StackFrame frame)
        {
            return frame.Method.DeclaringType.Assembly == program && frame.LineNumber > 0;
        }

        /// <summary>
        /// The debug symbols hold no end columns, so the line's text gives the columns: from its
        /// first character to just past its last, leaving out blanks.
        /// </summary>
        private DebugLocation MakeLocation(Location location)
        {
            string text = (location.LineNumber <= sourceLines.Length) ? sourceLines[location.LineNumber - 1] : "";
            int start = text.Length - text.TrimStart().Length;
            return new DebugLocation(location.SourceFile, location.LineNumber, start + 1, text.TrimEnd().Length + 1);
        }

        /// <summary>
        /// The exception's Message, read by calling its getter in the stopped program.
        /// </summary>
        private string ExceptionMessage(ObjectMirror exception)
        {
            // The getter is declared by System.Exception or a type between.
            MethodMirror getter = null;
            for (TypeMirror type = exception.Type; getter == null; type = type.BaseType)
                getter = type.GetMethod("get_Message");
            return ((StringMirror)exception.InvokeMethod(thread, getter, new Value[0])).Value;
        }
    }
}
