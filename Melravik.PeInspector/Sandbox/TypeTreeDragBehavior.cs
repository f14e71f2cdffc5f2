/*
 * Supplies drag data for type tree nodes whose target is a reflection member. The member is stored
 * under a custom format name, and copy is the only effect allowed.
 */
namespace Melravik.PeInspector.Sandbox {
  using System.Windows;
  using Melravik.PeInspector.Reflection;
  using System.Reflection;

  internal class TypeTreeDragBehavior : DragBehavior {
    internal const string MemberFormatName = "MetadataMember";
    
    public override IDataObject GetDataObject(FrameworkElement element, out DragDropEffects allowedEffects) {
      var data = element.DataContext as TreeNodeViewModel;
      if (data != null) {
        var member = data.Target as MemberInfo;
        if (member != null) {
          IDataObject dragData = new DataObject();
          dragData.SetData(MemberFormatName, member);
          allowedEffects = DragDropEffects.Copy;
          return dragData;
        }
      }

      // Any other element, including a node whose target is not a member, cannot be dragged.
      allowedEffects = DragDropEffects.None;
      return null;
    }
  }
}
