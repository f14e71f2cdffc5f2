using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// Sample code that DecompilerTests decompiles through MirrorLoadContext. The test assembly is a
// debug build, so the samples carry its IL shapes (nop, locals for conditions and results).
namespace AssemblyAnalyzer.Tests.PeInspector
{
    public class DecompilerBase
    {
        /// <summary>
        /// Ignores size; the derived constructor still passes it, and the expected C# keeps that
        /// base(size) call ahead of the assignment.
        /// </summary>
        protected DecompilerBase(int size)
        {
        }
    }

    public class DecompilerSamples : DecompilerBase
    {
        private readonly int _size;

        public DecompilerSamples(int size) : base(size)
        {
            // For example, size 4 stores 8.
            _size = size * 2;
        }

        public static string Compare(int a, int b, string text)
        {
            // The short-circuit && and || compile to separate branches, which the expected output
            // joins back into one if/else-if chain.
            if (a > b && text.Length > 0)
                return "both";
            else if (a < b || text == null)
                return "either";
            return "neither";
        }

        /// <summary>
        /// The expected output inverts this condition, giving a &lt;= b ? b : a.
        /// </summary>
        public static int Larger(int a, int b) => a > b ? a : b;

        /// <summary>
        /// For n = 5: the while loop reaches 6, the do loop steps down to 5, and the for loop adds
        /// 0 through 4, so the result is 15.
        /// </summary>
        public static int Loops(int n)
        {
            int total = 0;
            while (total < n)
                total += 3;
            do
                total--;
            while (total > n);
            for (int i = 0; i < n; i++)
                total += i;
            return total;
        }

        public static int SumList(List<int> items)
        {
            int sum = 0;
            // On a List this loop runs an enumerator inside a try/finally, which is written back
            // as foreach.
            foreach (int item in items)
                sum += item;
            return sum;
        }

        public static int SumArray(int[] items)
        {
            int sum = 0;
            // On an array this loop becomes an index loop over a copy of the array.
            foreach (int item in items)
                sum += item;
            return sum;
        }

        public static string Dense(int n)
        {
            switch (n)
            {
                case 0: return "zero";
                case 1: return "one";
                case 2: return "two";
                default: return "many";
            }
        }

        public static string Sparse(int n)
        {
            // Cases 10, 11 and 13 become one jump table on n - 10, whose empty slot for 12 goes to
            // the default.
            switch (n)
            {
                case 10: return "ten";
                case 11: return "eleven";
                case 13: return "thirteen";
            }
            return "other";
        }

        public static int Guarded(string text)
        {
            try { return int.Parse(text); }
            catch (FormatException) { return -1; }
            finally { Console.WriteLine(); }
        }

        public static int Read(string text)
        {
            using (var reader = new StringReader(text))
                return reader.Read();
        }

        public static Func<int, int> Doubler() => x => x * 2;

        public static Func<int, string> Describe() => delegate (int n)
        {
            if (n > 0)
                return "positive";
            return "other";
        };

        public static IQueryable<int> Query(IQueryable<int> source) => from x in source where x > 10 select x * 2;

        public static IQueryable<int> QueryMany(IQueryable<int> source) => from x in source from y in Enumerable.Range(0, x) select x + y;

        public static List<int> Initialized(int n) => new List<int> { n, n + 1 };

        public static string Required(string text) => text ?? throw new ArgumentNullException("text");

        /// <summary>
        /// Both 0 and n are boxed to object for the format arguments.
        /// </summary>
        public static string Boxed(int n) => String.Format("{0} {1}", 0, n);

        public static int Parsed(string text)
        {
            try { return int.Parse(text); }
            catch (FormatException ex) { Console.WriteLine(ex.Message); return 0; }
        }

        public static int Cell(int[,] grid)
        {
            grid[0, 1] = 5;
            return grid[1, 2];
        }

        public static string Either(string a, string b) => a ?? b;

        public static int StoreAt(int[] items)
        {
            int i = 0;
            // The old i (0) is the index, so items[0] gets 7 and 1 is returned.
            items[i++] = 7;
            return i;
        }

        /// <summary>
        /// Returns the value from before the increment, so Next(4) returns 4.
        /// </summary>
        public static int Next(int n) => n++;

        public static DecompilerCell First()
        {
            var cell = new DecompilerCell();
            cell.Row = 3;
            return cell;
        }

        public static int Made(int row)
        {
            var cell = new DecompilerCell(row);
            return cell.Row + cell.Row;
        }

        /// <summary>
        /// Both operands become long before multiplying, so 100000 * 100000 gives 10000000000
        /// instead of overflowing int.
        /// </summary>
        public static long Product(int a, int b) => (long)a * b;

        /// <summary>
        /// __makeref compiles to mkrefany, which the decompiler does not express.
        /// </summary>
        public static int RefValue(int x)
        {
            TypedReference reference = __makeref(x);
            return __refvalue(reference, int);
        }
    }

    public struct DecompilerCell
    {
        public int Row;

        public DecompilerCell(int row)
        {
            Row = row;
        }
    }

    /// <summary>
    /// Members with fields of their own: an array with an initializer and an event raised with ?.
    /// </summary>
    public class DecompilerFields
    {
        /// <summary>
        /// Three ints, so the static constructor creates new int[3] and copies the values in from
        /// stored data.
        /// </summary>
        public static readonly int[] Primes = { 2, 3, 5 };

        public event EventHandler Changed;

        /// <summary>
        /// The event field is read once and that copy is null-tested before Invoke.
        /// </summary>
        public void Raise() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
