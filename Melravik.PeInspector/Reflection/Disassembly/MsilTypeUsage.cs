namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// How a member depends on a type.
    /// </summary>
    public enum MsilTypeUsage
    {
        /// <summary>The type is the base type of the dependent type.</summary>
        Extends,
        /// <summary>The dependent type implements the interface.</summary>
        Implements,
        /// <summary>The type is a custom attribute applied to the member.</summary>
        Attribute,
        /// <summary>The dependent method is an extension method of the type.</summary>
        Extension,
        /// <summary>An instance of the type is created (newobj).</summary>
        Instantiation,
        /// <summary>A value of the type is thrown.</summary>
        Thrown,
        /// <summary>A catch clause catches the type.</summary>
        Caught,
        /// <summary>The method returns the type.</summary>
        ReturnValue,
        /// <summary>A parameter of the method has the type.</summary>
        ParameterDeclaration,
        /// <summary>A local variable of the method has the type.</summary>
        LocalDeclaration,
        /// <summary>castclass, unbox or unbox.any.</summary>
        Cast,
        /// <summary>isinst.</summary>
        TypeCheck,
        /// <summary>ldtoken of the type.</summary>
        TokenLoad,
        /// <summary>Any other instruction with the type as operand (box, newarr, initobj, sizeof...).</summary>
        Reference
    }
}
