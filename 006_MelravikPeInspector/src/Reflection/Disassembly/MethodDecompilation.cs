namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The result of decompiling one method's MSIL: its statements, the IL range of each
    /// statement, code metrics and, for a constructor, the base or this constructor call.
    /// <see cref="MsilDecompiler"/> produces it and the code document builders read it; the
    /// members come with the decompiler.
    /// </summary>
    internal partial class MethodDecompilation
    {
    }
}
