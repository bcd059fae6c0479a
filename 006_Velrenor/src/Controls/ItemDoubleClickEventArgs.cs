/*
 * Carries the line and column of a double-clicked item, taken from a parse node's token location,
 * from two explicit numbers or from a Position.
 */
using System;

using ActiproSoftware.SyntaxEditor;

using KPL.Compiler.Parsing;

namespace Velrenor.Controls
{
    class ItemDoubleClickEventArgs : EventArgs
    {
        public readonly int Line;
        public readonly int Column;

        public ItemDoubleClickEventArgs(ParseNode Node)
        {
            Line=Node.Token.Location.Line;
            Column=Node.Token.Location.Column;
        }
        public ItemDoubleClickEventArgs(int Line, int Column)
        {
            this.Line = Line;
            this.Column = Column;
        }
        /// <summary>
        /// A Position's Character value is stored as Column.
        /// </summary>
        public ItemDoubleClickEventArgs(Position Position)
        {
            Line = Position.Line;
            Column = Position.Character;
        }
    }
}
