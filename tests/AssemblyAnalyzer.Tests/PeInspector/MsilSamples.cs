/*
 * Holds small methods and types, each written to give the compiler a particular MSIL shape that
 * the MSIL tests read back. The shapes are a conditional branch, a long forward branch, a switch
 * table, try/catch/finally, calls and field stores, a generic parameter, an escaped string, an
 * empty body, and abstract and extern methods with no body. A type with a field, an event, a
 * property and an interface method serves the type declaration test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// Sample code whose MSIL MsilTests reads through MirrorLoadContext.
namespace AssemblyAnalyzer.Tests.PeInspector
{
    public abstract class MsilSamples
    {
        private int _count;

        public static int Max(int a, int b)
        {
            if (a > b)
                return a;
            return b;
        }

        /// <summary>
        /// The block is longer than a short branch reaches.
        /// </summary>
        public static string Far(string text)
        {
            // The text parameter is assigned to, so each append stores back into argument 0 with
            // starg.s.
            if (text == null)
            {
                text += "a"; text += "b"; text += "c"; text += "d"; text += "e"; text += "f";
                text += "g"; text += "h"; text += "i"; text += "j"; text += "k"; text += "l";
            }
            return text;
        }

        public static string Name(int n)
        {
            // Cases 0, 1 and 2 are consecutive, which lets them form one switch table, with
            // default as the fall-through.
            switch (n)
            {
                case 0: return "zero";
                case 1: return "one";
                case 2: return "two";
                default: return "many";
            }
        }

        public static int Parse(string text)
        {
            // A return inside try and inside catch must leave the protected region, and the
            // finally adds an endfinally.
            try { return int.Parse(text); }
            catch (FormatException) { return -1; }
            finally { Console.WriteLine(); }
        }

        public int Add(List<string> list)
        {
            list.Add("item");
            _count = list.Count;
            return _count;
        }

        /// <summary>
        /// The return and element type is the method's own type parameter, shown in MSIL as !!0.
        /// </summary>
        public static T First<T>(T[] items) => items[0];

        /// <summary>
        /// The quotes and the newline must be escaped again when the ldstr operand is written.
        /// </summary>
        public static string Quote() => "say \"hi\"\n";

        public static void Empty() { }

        /// <summary>
        /// An abstract method has no IL body.
        /// </summary>
        public abstract void Nothing();

        /// <summary>
        /// An extern P/Invoke method has no IL body either, and its import carries the calling
        /// convention.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTickCount();
    }

    /// <summary>
    /// A class with a field, an event, a read-only property and an interface method, for the type
    /// declaration test.
    /// </summary>
    public class MsilShape : IDisposable
    {
        public int Size;
        public event EventHandler Changed;
        public int Length { get { return Size; } }
        public void Dispose() { Changed(this, EventArgs.Empty); }
    }
}
