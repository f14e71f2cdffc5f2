using System;

// Sample code whose dependencies DependencyTests follow through MirrorLoadContext.
namespace AssemblyAnalyzer.Tests.PeInspector
{
    public interface IDependencySample
    {
        int Measure();
    }

    public class DependencyBase : IDependencySample
    {
        protected int count;

        public virtual int Measure() => count;
    }

    public class DependencyDerived : DependencyBase
    {
        public override int Measure()
        {
            count = count + 1;
            return Twice(count);
        }

        private static int Twice(int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");
            return n * 2;
        }
    }

    // Inherits DependencyDerived.Measure, so it implements the interface with that method again.
    public class DependencyLeaf : DependencyDerived
    {
    }

    public static class DependencyCaller
    {
        public static int Run() => new DependencyDerived().Measure();
    }
}
