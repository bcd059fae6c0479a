using System;
using System.CodeDom;

namespace KPL.Compiler.CodeDom
{
    /// <summary>
    /// Specifies a "Continue" C# like statement, that illustrates
    /// the "nestLevel", the index specifies how many levels to go up
    /// </summary>
    [Serializable]
    public class DomContinueStatement : CodeCommentStatement
    {
        /// <summary>
        /// Constructor that takes the nest level to break to
        /// </summary>
        /// <param name="nestLevel">The nest level, 1 will break up only the current loop</param>
        internal DomContinueStatement(int nestLevel)
        {
            this.nestLevel = nestLevel;
            Comment = new CodeComment("Continue");
        }

        /// <summary>
        /// Gets the nest level to break up
        /// </summary>
        public int NestLevel
        {
            get
            {
                return nestLevel;
            }
        }

        private int nestLevel;
    }
}
