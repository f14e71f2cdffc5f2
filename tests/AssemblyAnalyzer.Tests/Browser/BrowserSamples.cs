using System;

// Sample code that BrowserTests reads through MirrorLoadContext, as the assembly browser does.
namespace AssemblyAnalyzer.Tests.Browser
{
    public class Basket<T>
    {
        private int count;

        public Basket(int capacity) { count = capacity; }

        public void Add(T item) { count++; }

        protected string Label { get { return "basket"; } set { } }

        public event EventHandler Emptied { add { } remove { } }

        internal struct Slot { }
    }

    public delegate void BasketHandler(Basket<int> basket);
}
