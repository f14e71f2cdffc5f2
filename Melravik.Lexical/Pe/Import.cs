/*
 * Represents one imported entry, identified by an ordinal hint and optionally by a name, with an
 * undecorated form derived from that name.
 */
namespace Melravik.Lexical.Pe {
    using System;

    public class Import {
        public UInt16 Ordinal { get; private set; }
        public String Name { get; private set; }
        public String UndecoratedName { get; private set; }

        public Import(UInt16 ordinalHint) {
            this.Ordinal = ordinalHint;
        }

        public Import(UInt16 ordinalHint, String name) : this(ordinalHint) {
            this.Name = name;
            this.UndecoratedName = PeModule.UndecorateName(name);
        }

        public override String ToString() {
            if (this.Name == null) {
                return "@" + this.Ordinal;
            } else {
                return String.Format("{0} [@ {1}]", this.Name, this.Ordinal);
            }
        }
    }
}
