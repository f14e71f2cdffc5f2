/*
 * Drag behavior for the type tree, inheriting everything from DragBehavior.
 */
using Melravik.PeInspector.Reflection;

namespace Melravik.PeInspector.Reflection
{
    internal class TypeTreeDragBehavior : DragBehavior
    {
    }
}
