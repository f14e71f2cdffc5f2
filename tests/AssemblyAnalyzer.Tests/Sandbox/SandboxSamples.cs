using System;

// Sample types that SandboxTests creates in the sandbox's AppDomain, loaded there from this
// test assembly.
namespace AssemblyAnalyzer.Tests.Sandbox
{
    public class Counter
    {
        public int Count;

        public Counter(int count) { Count = count; }

        public int Add(int amount) { return Count += amount; }

        public override string ToString() { return Count + " in " + AppDomain.CurrentDomain.FriendlyName; }
    }

    public class FaultyCounter
    {
        public FaultyCounter() { throw new InvalidOperationException("No counter today."); }
    }
}
