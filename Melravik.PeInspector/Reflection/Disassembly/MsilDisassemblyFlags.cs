/*
 * Disassembly options as bit flags that can be combined with |; Full sets all three, giving 7 (1 |
 * 2 | 4).
 */
using System;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    [Flags]
    public enum MsilDisassemblyFlags
    {
        TrackReferences = 1,
        IncludeMsilInstructions = 2,
        IncludeSourceCode = 0x4,
        Full = TrackReferences | IncludeMsilInstructions | IncludeSourceCode
    }
}
