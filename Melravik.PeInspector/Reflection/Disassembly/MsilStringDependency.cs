/*
 * Holds a string literal with a module and IL offset; the value is fixed at construction and
 * GetString returns it unchanged.
 */
using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A string literal loaded by ldstr.
    /// </summary>
    public class MsilStringDependency : MsilDependency
    {
        private readonly string _value;

        public MsilStringDependency(Module targetModule, string value, int offset)
            : base(targetModule, offset)
        {
            // A null value throws here, so GetString never returns null.
            if (value == null)
                throw new ArgumentNullException("value");

            _value = value;
        }

        public string GetString()
        {
            return _value;
        }
    }
}
