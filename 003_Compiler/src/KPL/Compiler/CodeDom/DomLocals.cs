/*
 * Tracks the parameters and local variables visible while a method body is built, as a stack of
 * scope frames. BeginScope pushes the current frame onto the parent list and opens an empty one,
 * and EndScope restores the frame pushed last, so the two calls must be paired. Lookups by name
 * ignore case and walk from the innermost frame outward, checking each frame's parameters before
 * its variables. The first match decides the result. GetReference also marks the entry it finds as
 * referenced, and the unused-parameter and unused-variable queries read that mark afterwards.
 */
using System;
using System.Collections.Generic;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.CodeDom
{
    [Serializable()]
    public class DomLocals
    {
        /// <summary>
        /// Enclosing frames in push order; the last element is the frame directly outside the
        /// current one.
        /// </summary>
        List<ScopeFrame> parents;
        /// <summary>
        /// Innermost frame; AddParameter and AddVariable always add here, never to a parent.
        /// </summary>
        ScopeFrame scope;

        public DomLocals()
        {
            parents = new List<ScopeFrame>();

            scope = new ScopeFrame();
            scope.parameters = new List<DomParameterBuilder>();
            scope.variables = new List<DomVariableDeclaration>();
        }

        /// <summary>
        /// The frame being left keeps its entries and becomes current again after the matching
        /// EndScope.
        /// </summary>
        public void BeginScope()
        {
            parents.Add(scope);
            scope = new ScopeFrame();
            scope.parameters = new List<DomParameterBuilder>();
            scope.variables = new List<DomVariableDeclaration>();
        }

        /// <summary>
        /// Discards the current frame with everything declared in it. Without an earlier BeginScope
        /// the index is -1 and the list indexer throws.
        /// </summary>
        public void EndScope()
        {
            scope = parents[parents.Count - 1];
            parents.RemoveAt(parents.Count - 1);
        }

        /// <summary>
        /// True for reserved words and for any parameter or variable in any visible frame, so a
        /// name declared in an outer block also blocks a new one in an inner block. For example,
        /// with "Count" declared outside, "count" inside is reported as in use.
        /// </summary>
        internal bool IsNameInUse(string Name)
        {
            if (GrammarDefinition.IsReservedWord(Name))
                return true;

            ScopeFrame current = scope;
            int index = parents.Count - 1;
            while (current != null)
            {
                for (int i = 0; i < current.parameters.Count; i++)
                {
                    if (String.Compare(Name, current.parameters[i].Name, true) == 0)
                        return true;
                }

                for (int i = 0; i < current.variables.Count; i++)
                {
                    if (String.Compare(Name, current.variables[i].Name, true) == 0)
                        return true;
                }

                // After the current frame, the walk visits parents from the last one down to index
                // 0 and then stops.
                if (index < 0)
                    current = null;
                else
                    current = parents[index--];
            }

            return false;
        }

        /// <summary>
        /// Only the current frame is examined, so parameters in frames that have already ended are
        /// not reported.
        /// </summary>
        internal List<DomParameterBuilder> GetUnusedParameters()
        {
            List<DomParameterBuilder> unusedParameters = new List<DomParameterBuilder>();

            for (int j = 0; j < this.scope.parameters.Count; j++)
            {
                if (!this.scope.parameters[j].WasReferenced)
                    unusedParameters.Add(this.scope.parameters[j]);
            }

            return unusedParameters;
        }

        /// <summary>
        /// Like GetUnusedParameters, this covers only the current frame, and a variable counts as
        /// unused when GetReference has not marked it.
        /// </summary>
        internal List<DomVariableDeclaration> GetUnusedVariables()
        {
            List<DomVariableDeclaration> unusedVariables = new List<DomVariableDeclaration>();
            for (int j = 0; j < this.scope.variables.Count; j++)
            {
                if (this.scope.variables[j].GetWasReferenced() != null &&
                    !this.scope.variables[j].GetWasReferenced())
                    unusedVariables.Add(this.scope.variables[j]);
            }

            return unusedVariables;
        }

        /// <summary>
        /// Only identifier and variable nodes carry a name to look up. Any other node kind throws,
        /// with a localized message naming the key.
        /// </summary>
        internal DomVariableReference GetReferenceFromNode(ParseNode node)
        {
            if (node.Key == SymbolKey.Identifier ||
                node.Key == SymbolKey.Variable)
                return GetReference(node.Terminal.Text);

            throw new NotImplementedException(StringResources.GetString("Compiler", "NodeTypeReferenceFailed",
                "Cannot get a reference for node type ", new object[] { node.Key }));
        }

        /// <summary>
        /// Returns null when the name is unknown in every visible frame. A hit sets the referenced
        /// flag on the entry, so resolving a name counts as a use for the unused warnings.
        /// </summary>
        public DomVariableReference GetReference(string Name)
        {
            ScopeFrame current = this.scope;
            int index = parents.Count - 1;

            while (current != null)
            {
                for (int i = 0; i < current.parameters.Count; i++)
                {
                    if (String.Compare(Name, current.parameters[i].Name, true) == 0)
                    {
                        current.parameters[i].WasReferenced = true;
                        return new DomVariableReference(current.parameters[i]);
                    }
                }

                for (int i = 0; i < current.variables.Count; i++)
                {
                    if (String.Compare(Name, current.variables[i].Name, true) == 0)
                    {
                        current.variables[i].SetWasReferenced(true);
                        return new DomVariableReference(current.variables[i]);
                    }
                }

                if (index < 0)
                    current = null;
                else
                    current = parents[index--];
            }

            return null;
        }
        internal void AddParameter(DomParameterBuilder parm)
        {
            this.scope.parameters.Add(parm);
        }

        internal void AddVariable(DomVariableDeclaration declaration)
        {
            this.scope.variables.Add(declaration);
        }

        /// <summary>
        /// Counts only the current frame, not the enclosing ones.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} Parameters, {1} Local Variables",
                scope.parameters.Count, scope.variables.Count);
        }

        /// <summary>
        /// The nearest declaration decides. If an inner frame declares a variable "x" and an outer
        /// frame a parameter "x", the variable is met first and the result is false.
        /// </summary>
        internal bool IsParameterName(string Name)
        {
            ScopeFrame current = this.scope;
            int index = parents.Count - 1;
            while (current != null)
            {
                for (int i = 0; i < current.parameters.Count; i++)
                {
                    if (String.Compare(Name, current.parameters[i].Name, true) == 0)
                        return true;
                }

                for (int i = 0; i < current.variables.Count; i++)
                {
                    if (String.Compare(Name, current.variables[i].Name, true) == 0)
                        return false;
                }

                if (index < 0)
                    current = null;
                else
                    current = parents[index--];
            }

            return false;
        }

        /// <summary>
        /// Mirror of IsParameterName: true only when the nearest declaration of the name is a
        /// variable.
        /// </summary>
        internal bool IsVariableName(string Name)
        {
            ScopeFrame current = this.scope;
            int index = parents.Count - 1;
            while (current != null)
            {
                for (int i = 0; i < current.parameters.Count; i++)
                {
                    if (String.Compare(Name, current.parameters[i].Name, true) == 0)
                        return false;
                }

                for (int i = 0; i < current.variables.Count; i++)
                {
                    if (String.Compare(Name, current.variables[i].Name, true) == 0)
                        return true;
                }

                if (index < 0)
                    current = null;
                else
                    current = parents[index--];
            }

            return false;
        }

        /// <summary>
        /// One block level, holding the parameters and variables declared at the same depth.
        /// </summary>
        [Serializable()]
        private class ScopeFrame
        {
            public List<DomParameterBuilder> parameters = new List<DomParameterBuilder>();
            public List<DomVariableDeclaration> variables = new List<DomVariableDeclaration>();
        }
    }
}
