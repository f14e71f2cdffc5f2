using System.Windows.Controls;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The view of a TypeMembersViewModel.
    /// </summary>
    public partial class TypeMembersView : UserControl
    {
        public TypeMembersView()
        {
            InitializeComponent();
        }
    }
}
