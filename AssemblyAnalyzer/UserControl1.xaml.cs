/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace AssemblyAnalyzer;

public partial class UserControl1 : UserControl
{
    public UserControl1()
    {
        InitializeComponent();
    }
}
