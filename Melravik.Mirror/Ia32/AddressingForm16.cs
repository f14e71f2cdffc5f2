/*
 * Names the 16-bit ModRM r/m forms in encoding order, 0 through 7.
 */
namespace Melravik.Mirror.Ia32
{
    public enum AddressingForm16
    {
        BX_SI,
        BX_DI,
        BP_SI,
        BP_DI,
        SI,
        DI,
        disp16,
        BX
    }
}
