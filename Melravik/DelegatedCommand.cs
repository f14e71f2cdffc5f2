using System;
using System.Windows.Input;

namespace Melravik
{
    /// <summary>
    /// ICommand implementation that delegates to an action without an argument. The command
    /// parameter is ignored.
    /// </summary>
    public class DelegatedCommand : DelegatedCommandBase, ICommand
    {
        private Action _action;
        private Func<bool> _canExecute;

        /// <summary>
        /// The action is required. A null canExecute means the command is always enabled.
        /// </summary>
        public DelegatedCommand(Action action, Func<bool> canExecute = null)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
