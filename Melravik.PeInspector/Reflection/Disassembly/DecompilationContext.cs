namespace Melravik.PeInspector.Reflection.Disassembly
{
	/// <summary>
	/// Base of the per-procedure state of a decompiler, such as NativeDecompilationContext; it holds
	/// nothing of its own.
	/// </summary>
	internal abstract class DecompilationContext
	{
		protected DecompilationContext()
		{
		}
	}
}
