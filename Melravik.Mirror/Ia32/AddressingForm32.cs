/*
 * Names the 32-bit ModRM r/m forms in encoding order; 4 selects a SIB byte.
 */
namespace Melravik.Mirror.Ia32
{
    public enum AddressingForm32
    {
        eax,
        ecx,
        edx,
        ebx,
        Sib,
        ebp,
        esi,
        edi
    }
}
