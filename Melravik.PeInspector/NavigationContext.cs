/*
 * Holds one navigation command and rejects null in the constructor, so NavigateToCommand is never
 * null afterwards.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Melravik.Mirror;
using System.Windows;
using System.Windows.Threading;

namespace Melravik.PeInspector
{
   public class NavigationContext
   {
      private ICommand _navigateToCommand;

      public NavigationContext(ICommand navigateToCommand)
      {
         if (navigateToCommand == null) throw new ArgumentNullException("navigateToCommand");
         NavigateToCommand = navigateToCommand;
      }

      public ICommand NavigateToCommand
      {
         get { return _navigateToCommand; }
         // The setter is private, so only the constructor sets it and the command stays fixed for
         // the object's lifetime.
         private set { _navigateToCommand = value; }
      }
   }
}
