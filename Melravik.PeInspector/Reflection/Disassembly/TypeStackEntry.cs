using System;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The type of a value on the evaluation stack while a method's IL is scanned for its
    /// dependencies, held either as a type or as a reference to one.
    /// </summary>
    internal abstract class TypeStackEntry
    {
        public abstract Type Type { get; }

        public abstract ModuleMemberReference TypeRef { get; }
    }
}
