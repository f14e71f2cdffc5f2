/*
 * Names ModRM mod values; disp16 and disp32 share 2, so reg is 3.
 */
namespace Melravik.Mirror.Ia32
{
    public enum Mod
    {
        None,
        disp8,
        disp16 = 2,
        disp32 = 2,
        reg
    }
}
