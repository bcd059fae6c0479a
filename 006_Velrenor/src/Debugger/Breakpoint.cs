using System.Collections.Generic;
using Mono.Debugger.Soft;

namespace KPL.Debugger
{
    /// <summary>
    /// A place in the program's source: a 1-based line, and the 1-based columns of the line's
    /// first character and of the one just past its last (leading and trailing blanks left out).
    /// </summary>
    public class DebugLocation
    {
        public readonly string Filename;
        public readonly int LineNumber;
        public readonly int StartColumn;
        public readonly int EndColumn;

        internal DebugLocation(string filename, int lineNumber, int startColumn, int endColumn)
        {
            Filename = filename;
            LineNumber = lineNumber;
            StartColumn = startColumn;
            EndColumn = endColumn;
        }
    }

    /// <summary>
    /// A breakpoint on one line; it holds a request for every method that has code on the line.
    /// </summary>
    public class Breakpoint
    {
        public readonly DebugLocation ActiveLocation;
        internal readonly List<BreakpointEventRequest> Requests = new List<BreakpointEventRequest>();

        internal Breakpoint(DebugLocation activeLocation)
        {
            ActiveLocation = activeLocation;
        }
    }
}
