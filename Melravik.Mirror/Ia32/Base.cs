/*
 * Names SIB base register values in encoding order; 5 is disp.
 */
namespace Melravik.Mirror.Ia32
{
    public enum Base
    {
        eax,
        ecx,
        edx,
        ebx,
        esp,
        disp,
        esi,
        edi
    }
}
