/*
 * Docked control that holds a list of DockPane objects, filled from XAML content through the Panes
 * content property. It docks itself inside a parent DockPanel according to its Dock value.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Melravik.Controls
{
    /// <summary>
    /// Represents a docking region containing one or more <see cref="DockPane"/> controls.
    /// </summary>
    [ContentProperty("Panes")]
    public class DockRegion : Control
    {
        static DockRegion()
        {
            // Reuses DockPanel.DockProperty through AddOwner with a default of Left, and marks it
            // as affecting the parent's arrange so that a change re-lays out the surrounding
            // panel.
            DockProperty = DockPanel.DockProperty.AddOwner(typeof(DockRegion),
                new FrameworkPropertyMetadata(Dock.Left, FrameworkPropertyMetadataOptions.AffectsParentArrange));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockRegion), new FrameworkPropertyMetadata(typeof(DockRegion)));
        }

        public DockRegion()
        {
            _panes = new ObservableCollection<DockPane>();
        }

        #region Dock
        public static readonly DependencyProperty DockProperty;

        public Dock Dock
        {
            get { return (Dock)GetValue(DockProperty); }
            set { SetValue(DockProperty, value); }
        }
        #endregion

        #region Panes
        /// <summary>
        /// Each instance gets its own collection in the constructor; the getter exposes it as
        /// Collection&lt;DockPane&gt;, and there is no setter.
        /// </summary>
        private ObservableCollection<DockPane> _panes;

        public Collection<DockPane> Panes
        {
            get { return _panes; }
        }
        #endregion
    }
}
