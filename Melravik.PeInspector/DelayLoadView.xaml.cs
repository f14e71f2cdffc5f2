using System.Windows.Controls;

namespace Melravik.PeInspector
{
	/// <summary>
	/// Interaction logic for DelayLoadView.xaml
	/// </summary>
	public partial class DelayLoadView : UserControl
	{
		public DelayLoadView ()
		{
			// Creates the progress presenter; that field stays null until this runs.
			InitializeComponent ();
		}
	}

}
