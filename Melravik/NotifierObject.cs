using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melravik
{
    /// <summary>
    /// Base for bindable objects. Property setters call OnPropertyChanged() with no argument and
    /// the compiler supplies the caller's member name.
    /// </summary>
    public class NotifierObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
		/// <remarks>By default, the property name is automatically supplied from the calling method via the CallerMemberName.</remarks>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var e = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(e);
        }


		/// <summary>
		/// Raises this object's PropertyChanged event.
		/// </summary>
		/// <param name="e">The PropertyChangedEventArgs object to be passed to PropertyChange event consumers</param>
		/// <remarks>Supports custom PropertyChange event arguments through inheritance</remarks>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot make the delegate null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }


}
