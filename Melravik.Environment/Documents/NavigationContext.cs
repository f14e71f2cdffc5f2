/*
 * Holds one required navigation command and lets callers navigate to an object by passing it as
 * that command's parameter.
 */
using System;
using System.Windows.Input;

namespace Melravik.Environment.Documents
{
    public class NavigationContext
    {
        public NavigationContext(ICommand navigateToCommand)
        {
            if (navigateToCommand == null)
                throw new ArgumentNullException("navigateToCommand");

            this.NavigateToCommand = navigateToCommand;
        }

        public ICommand NavigateToCommand { get; private set; }

        public void NavigateTo(object obj)
        {
            // Execute runs only when CanExecute accepts obj; otherwise the call does nothing.
            if (NavigateToCommand.CanExecute(obj))
                NavigateToCommand.Execute(obj);
        }
    }
}
