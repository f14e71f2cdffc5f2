/*
 * Six labels for how a record uses the evaluation stack.
 */
namespace Melravik.PeInspector.Reflection.Disassembly
{
    public enum MsilRecordStackUsage
    {
        Normal,
        Array,
        ArrayIndex,
        Condition,
        Instance,
        Argument
    }
}
