/*
 * Pairs a user control with a detail view model that holds one header object for display. The
 * ViewTypeAttribute on the model names the control to use.
 */
namespace Melravik.PeInspector
{
    using System;
    using System.Diagnostics;
    using System.Windows.Controls;

    using Melravik.Environment;
    using Melravik.Environment.Documents;

    public partial class PeHeaderStructView : UserControl
    {
        public PeHeaderStructView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// The attribute names PeHeaderStructView as the view type for this model.
    /// </summary>
    [ViewTypeAttribute(typeof(PeHeaderStructView))]
    class PeHeaderStructViewModel : DetailViewModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object header;

        public object Header
        {
            get
            {
                return this.header;
            }
            // Private setter: the header is set once in the constructor and cannot be replaced
            // from outside.
            private set
            {
                this.header = value;
            }
        }
        
        /// <summary>
        /// The header is required. Unlike the table view, it is also handed to the base class as
        /// the second argument.
        /// </summary>
        public PeHeaderStructViewModel(NavigationContext navigationContext, UiString heading, object header)
            : base(navigationContext, header, heading)
        {
            // A null header is rejected here, but only after the base constructor has already
            // received it.
            if (header == null)
                throw new ArgumentNullException("header");
            this.Header = header;
        }
    }
}
