// Sample code that DecompilerTests decompiles from this optimized build (OptimizedSamples.csproj).
namespace AssemblyAnalyzer.Tests.PeInspector
{
    public static class OptimizedDecompilerSamples
    {
        public static int[] Filled(int count)
        {
            var values = new int[count];
            values[0] = 1;
            return values;
        }

        public static string Pick(bool first, string a, string b, string c) => first ? a : (b ?? c);
    }
}
