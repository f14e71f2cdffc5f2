namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// A register that a procedure reads before writing it, so a value its caller supplies.
    /// </summary>
    public class NativeRegisterDependency : NativeDependency
    {
        public NativeRegisterDependency(long sourceOffset, Register register)
            : base(sourceOffset)
        {
            this.Register = register;
        }

        public Register Register { get; private set; }
    }
}
