using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Takes members dragged from the type tree onto the sandbox surface: a type or constructor
  /// creates an object, a method is invoked (on the selected object when it is an instance
  /// method), a field's value is read (of the selected object when it is an instance field).
  /// </summary>
  internal class SandboxDropBehavior : DropBehavior
  {
    private readonly SandboxViewModel _owner;

    internal SandboxDropBehavior(SandboxViewModel owner)
    {
      if (owner == null) throw new ArgumentNullException("owner");
      _owner = owner;
    }

    protected override void OnDragOver(FrameworkElement element, DragEventArgs e)
    {
      e.Effects = e.Data.GetDataPresent(TypeTreeDragBehavior.MemberFormatName) ? DragDropEffects.Copy : DragDropEffects.None;
      e.Handled = true;
    }

    protected override void OnDrop(FrameworkElement element, DragEventArgs e)
    {
      var member = e.Data.GetData(TypeTreeDragBehavior.MemberFormatName) as MemberInfo;
      if (member == null) return;
      var point = e.GetPosition(element);
      var selected = _owner.SelectedObject == null ? null : _owner.SelectedObject.Object;

      var type = member as Type;
      if (type != null) {
        var constructors = type.GetConstructors();
        // A type without a public constructor cannot be created here.
        if (constructors.Length > 0) _owner.PromptMethodArguments(point, constructors[0], constructors, null, type.Name);
        return;
      }
      var constructor = member as ConstructorInfo;
      if (constructor != null) {
        _owner.PromptMethodArguments(point, constructor, constructor.DeclaringType.GetConstructors(), null, constructor.DeclaringType.Name);
        return;
      }
      var method = member as MethodInfo;
      if (method != null) {
        var overloads = method.DeclaringType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
          .Where(m => m.Name == method.Name).ToArray<MethodBase>();
        _owner.PromptMethodArguments(point, method, overloads, selected, method.Name);
        return;
      }
      var field = member as FieldInfo;
      if (field != null) _owner.AddFieldValue(field, selected);
    }
  }
}
