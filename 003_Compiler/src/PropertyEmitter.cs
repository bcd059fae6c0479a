/*
 * Emits a Dom property in two steps: the constructor defines the property and creates method
 * emitters for its accessors, wiring their builders to it, and Finish then emits the accessor
 * bodies.
 */
using System.CodeDom;
using System.Reflection.Emit;

using KPL.Compiler.CodeDom;

/// <summary>
/// Emits a property and its accessor methods.
/// </summary>
internal class PropertyEmitter
{
	internal PropertyBuilder propertyBuilder;
	internal CodeMemberProperty property;
	internal TypeEmitter definingType;
	internal TypeRegistry typeContext;
	internal MethodEmitter2 getEmitter;
	internal MethodEmitter2 setEmitter;

	public PropertyEmitter(TypeEmitter DefiningType, CodeMemberProperty Property)
	{
		propertyBuilder = DefiningType.DefineProperty(Property);
		definingType = DefiningType;
		property = Property;
		typeContext = DefiningType.Resolver;

		if (property.HasGet)
		{
			// The cast requires a DomPropertyBuilder whenever HasGet or HasSet is true; any other
			// CodeMemberProperty throws InvalidCastException here.
			CodeMemberMethod getMethod = ((DomPropertyBuilder)Property).GetMethod;
			getEmitter = new MethodEmitter2(DefiningType, getMethod);
			propertyBuilder.SetGetMethod(getEmitter.GetBuilder());
		}

		if (property.HasSet)
		{
			CodeMemberMethod setMethod = ((DomPropertyBuilder)Property).SetMethod;
			setEmitter = new MethodEmitter2(DefiningType, setMethod);
			propertyBuilder.SetSetMethod(setEmitter.GetBuilder());
		}
	}

	internal void Finish()
	{
		// An emitter is null for an absent accessor, which is then skipped.
		if (getEmitter != null)
		{
			getEmitter.EmitBody();
		}

		if (setEmitter != null)
		{
			setEmitter.EmitBody();
		}
	}
}
