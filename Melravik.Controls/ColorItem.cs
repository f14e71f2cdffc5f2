/*
 * Holds a color and a name that only the constructor can set. Two items are equal only when both
 * the color and the name match.
 */
using System.Windows.Media;
using System.Diagnostics;

namespace Melravik.Controls {
    public class ColorItem : System.IEquatable<ColorItem> {
        public ColorItem(Color color, string name) {
            Color = color;
            Name = name;
        }

        public override string ToString() {
            // Each channel is written as two uppercase hex digits in alpha, red, green, blue
            // order, so opaque red named Red prints as Red (#FFFF0000).
            return string.Format("{0} (#{1:X2}{2:X2}{3:X2}{4:X2})", Name, Color.A, Color.R, Color.G, Color.B);
        }

        public override bool Equals(object obj) {
            if (!(obj is ColorItem)) return false;
            var other = (ColorItem)obj;
            return Equals(other);
        }

        public bool Equals(ColorItem other) {
            var equals = other != null && other.Color == Color && other.Name == Name;
            return equals;
        }

        public override int GetHashCode() {
            // Only the color is hashed. Equal items always share a color, so this agrees with
            // Equals; items with the same color but different names just collide.
            var hashCode = Color.GetHashCode();
            return hashCode;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Color _color;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;

        public Color Color {
            get { return _color; }
            private set { _color = value; }
        }

        public string Name {
            get { return _name; }
            private set { _name = value; }
        }
    }
}
