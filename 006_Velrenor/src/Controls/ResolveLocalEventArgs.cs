using System;

namespace Velrenor.Controls
{
    /// <summary>
    /// Asks for the value of the variable Name, shown in a data tip: the answer goes into Row.
    /// </summary>
    public class ResolveLocalEventArgs : EventArgs
    {
        public readonly string Name;
        public readonly DataTipRow Row;

        public ResolveLocalEventArgs(string name, DataTipRow row)
        {
            Name = name;
            Row = row;
        }
    }
}
