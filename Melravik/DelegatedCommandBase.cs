using System;
using System.Windows.Input;

namespace Melravik
{
    /// <summary>
    /// Base of the delegating commands: holds CanExecuteChanged. Handlers also hear
    /// CommandManager.RequerySuggested, so CommandManager.InvalidateRequerySuggested() refreshes them.
    /// </summary>
    public abstract class DelegatedCommandBase
    {
        private EventHandler _canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            var handler = _canExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
