/*
 * Declares types that cover many metadata shapes: a short-based enum with a negative member, an
 * attribute taking every kind of argument, a covariant interface, generic constraints, constants
 * of several kinds, events, an indexer, a method with try/catch/finally, a nested type and an
 * explicit-layout struct. The bodies matter only as metadata and IL to read, and nothing in this
 * file calls them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// Sample code that ReflectionTests reads through MirrorLoadContext and compares with
// System.Reflection on the same file.
namespace AssemblyAnalyzer.Tests.Mirror
{
    public enum SampleKind : short { None, First = 5, Last = -1 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SampleAttribute : Attribute
    {
        public SampleAttribute(int number, string text, Type type, SampleKind kind, int[] numbers, object boxed) { }
        public string Name { get; set; }
        public object[] Values;
        public SampleKind[] Kinds;
    }

    public interface ISample<out T> { T Value { get; } }

    public abstract class SampleBase
    {
        public abstract int Compute(int x);
        public virtual event EventHandler Changed;
    }

    /// <summary>
    /// The arguments cover int, string, Type, enum, int[] and a long boxed as object, plus a named
    /// property and fields holding object[] and enum[].
    /// </summary>
    [Sample(7, "seven", typeof(List<int>), SampleKind.First, new[] { 1, 2 }, 3L, Name = "n",
        Values = new object[] { "a", 1, typeof(string) }, Kinds = new[] { SampleKind.Last })]
    public class Sample<TKey, TValue> : SampleBase, ISample<TValue>, IDisposable
        where TKey : IComparable<TKey> where TValue : class, new()
    {
        public const int Answer = 42;
        public const string Empty = "";
        public const object Nothing = null;
        public const SampleKind Kind = SampleKind.Last;
        public static readonly int[] Table = { 1, 2, 3, 4, 5, 6, 7, 8 };
        // NonSerialized is stored as the NotSerialized field flag, not as a custom attribute row.
        [NonSerialized] public TKey Key;

        public TValue Value { get; private set; }
        public string this[int index] { get { return null; } set { } }
        public override event EventHandler Changed;
        public event Action<TKey> KeyChanged;

        public override int Compute(int x)
        {
            var text = x.ToString();
            // With x = 0 the division throws and text becomes the exception message; with x = 5
            // the result is 1 + 1 = 2.
            try { x = int.Parse(text) / x; }
            catch (DivideByZeroException e) { text = e.Message; }
            finally { Changed?.Invoke(this, EventArgs.Empty); }
            return x + text.Length;
        }

        public TResult Convert<TResult>(Func<TValue, TResult> converter) => converter(Value);
        public int CallList(List<int> list) { list.Add(Answer); KeyChanged?.Invoke(Key); return list.Count; }
        public void Dispose() { }
        public class Nested { }
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct SampleUnion
    {
        /// <summary>
        /// Low and Whole overlap at offset 0, and Other fills bytes 8 to 15 of the 16-byte struct.
        /// </summary>
        [FieldOffset(0)] public int Low;
        [FieldOffset(0)] public long Whole;
        [FieldOffset(8)] public double Other;
    }
}
