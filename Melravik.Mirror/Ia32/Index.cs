/*
 * Names SIB index register values in encoding order; 4 means none.
 */
namespace Melravik.Mirror.Ia32
{
    public enum Index
    {
        eax,
        ecx,
        edx,
        ebx,
        None,
        ebp,
        esi,
        edi
    }
}
