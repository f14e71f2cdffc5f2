/*
 * Classes a memory access as a load or a store; Unknown is zero.
 */
namespace Melravik.Mirror.Ia32
{
    public enum MemoryUsage
    {
        Unknown,
        Load,
        Store
    }
}
