using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.PeInspector
{
	/// <summary>
	/// Interaction logic for DialogTemplateView.xaml
	/// </summary>
	public partial class DialogTemplateView : UserControl
	{
		public DialogTemplateView ()
		{
			// Loads the XAML markup, which declares no child elements.
			InitializeComponent ();
		}
	}

}
