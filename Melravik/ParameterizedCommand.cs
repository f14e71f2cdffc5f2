using System;
using System.Windows.Input;

namespace Melravik
{
    /// <summary>
    /// ICommand implementation used to delegate action implementation to a predefined anonymous method which includes
	/// an expected argument type and does not return a value.
    /// </summary>
    public class ParameterizedCommand : DelegatedCommandBase, ICommand
    {
        private Action<object> _action;
        private Func<object, bool> _canExecute;

        /// <summary>
        /// The action is required. A null canExecute means the command is always enabled.
        /// </summary>
        public ParameterizedCommand(Action<object> action, Func<object, bool> canExecute = null)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter reaches both delegates unchanged and may be null when no
            // CommandParameter is set.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
