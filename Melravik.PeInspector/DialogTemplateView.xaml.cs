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
			// Loads the XAML markup: the frame, the caption and the controls.
			InitializeComponent ();
		}
	}

}
