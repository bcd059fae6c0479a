using System;
using System.CodeDom;
using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
    /// <summary>
    /// This class is used to represent the file and line number
    /// in the generated Code object
    /// </summary>
    [Serializable()]
    public class DomDebugLineInfo : CodeCommentStatement, IHasRange
    {
        private DomDebugLineInfo()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Constructs a new DomDebugLineInfo object
        /// </summary>
        /// <param name="Range">The SourceRange in the source file
        /// for this line</param>
        public DomDebugLineInfo(SourceRange Range)
            : base("Line " + Range.StartLine)
        {
            this.range = Range;
        }

        /// <summary>
        /// With a null node, the range is Empty and no line comment is set.
        /// </summary>
        internal DomDebugLineInfo(ParseNode Node)
        {
            if (Node == null)
                this.range = SourceRange.Empty;
            else
            {
                this.range = Node.Range;
                Comment = new CodeComment("Line " + range.StartLine);
            }
        }

        /// <summary>
        /// Gets the SourceRange refernce to the source file for this line object.
        /// Provides the Line and Column
        /// </summary>
        public SourceRange Range { get { return range; } }

        /// <summary>
        /// Returns a text output that represents information about this
        /// DomDebugLineInfo object
        /// </summary>
        /// <returns>A string of this object</returns>
        public override string ToString()
        {
            return "Debug Line Info: " + range.ToString();
        }

        SourceRange range;
    }
}
