/*
 * Represents an array element access in the compiler's code tree. It extends the CodeDOM indexer
 * expression with the element type the access yields and with the source ranges it came from. The
 * target is fixed at construction, and SetElementType can replace the element type later. The
 * ranges are filled in through the explicit ISettableRange methods.
 */
using System;
using System.CodeDom;
using KPL.Compiler.Parsing;

namespace KPL.Compiler.CodeDom
{
    [Serializable()]
    public class DomArrayIndex : CodeArrayIndexerExpression, ITypedObject, ISettableRange, IHasExtendedRange, IHasRange
    {
        /// <summary>
        /// Always throws, so instances come only from the constructor that takes a target and an
        /// element type.
        /// </summary>
        public DomArrayIndex()
        {
            throw new NotSupportedException();
        }

        public DomArrayIndex(CodeExpression Target, DomTypeReference ElementType)
            : base(Target)
        {
            base.TargetObject = Target;
            elemType = ElementType;
        }

        /// <summary>
        /// A variable target defers to its declaration, and a field target counts as initialized
        /// only when it is static. Any other target is treated as initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (TargetObject is DomVariableReference)
                    return ((DomVariableReference)TargetObject).Declaration.IsInitialized;
                if (TargetObject is DomFieldReference)
                    return ((DomFieldReference)TargetObject).IsStatic();
                return true;
            }
        }

        public void SetElementType(DomTypeReference elementType)
        {
            this.elemType = elementType;
        }

        public override string ToString()
        {
            return elemType + "[]";
        }

        public DomTypeReference ExpressionType { get { return elemType; } }

        public SourceRange ExtendedRange { get { return extendedRange; } }

        public SourceRange Range { get { return range; } }

        void ISettableRange.SetRange(SourceRange range, SourceRange extendedRange)
        {
            this.range = range;
            this.extendedRange = extendedRange;
        }

        void ISettableRange.SetRange(ParseNode node)
        {
            this.range = node.Range;
            this.extendedRange = node.ExtendedRange;
        }

        DomTypeReference elemType;
        SourceRange extendedRange;
        SourceRange range;
    }
}
