/*
 * A document with one current detail and a browser-like history. NavigateTo resolves a target to a
 * DetailViewModel through GetDetailViewModelFor and makes it current. The CurrentDetailViewModel
 * setter pushes the previous detail onto the back stack and clears the forward stack. GoBack and
 * GoForward move the current detail to the opposite stack and navigate to the popped one with
 * IsNavigating set, so the setter leaves both stacks alone. With Shift held, or through
 * OpenNewViewCommand, the target instead opens in a new DetailSurrogateViewModel document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Melravik.Environment.Services;

namespace Melravik.Environment.Documents
{
	/// <summary>
	/// A document that shows one detail at a time and keeps a back/forward history of the details
	/// it navigated to. Holding Shift while navigating opens the target in a new view.
	/// </summary>
	public class NavigationDocumentViewModel : DocumentViewModel
	{
		DetailViewModel                   _currentDetailViewModel;
				 NavigationContext        _navigationContext;
		/// <summary>
		/// Both stacks hold details that were current before; the top is the most recent.
		/// </summary>
		Stack<Object>                     _backStack;
		Stack<Object>                     _forwardStack;
		/// <summary>
		/// True only inside GoBack and GoForward, where the stacks are already updated and the
		/// setter must not push or clear again.
		/// </summary>
		Boolean                           _navigating;
		ICommand                          _goBackCommand;
		ICommand                          _goForwardCommand;
		ICommand                          _openNewViewCommand;

		protected NavigationDocumentViewModel()
		{
			// The context's command calls the one-argument NavigateTo, so navigation through
			// NavigateToCommand honors the Shift gesture.
			NavigationContext    = new NavigationContext(new ParameterizedCommand(NavigateTo));
			BackStack            = new Stack<Object>();
			ForwardStack         = new Stack<Object>();
			GoBackCommand        = new DelegatedCommand(GoBack, CanGoBack);
			GoForwardCommand     = new DelegatedCommand(GoForward, CanGoForward);
			OpenNewViewCommand   = new ParameterizedCommand(OpenNewView);
		}

		public NavigationContext NavigationContext
		{
			get { return _navigationContext;  }
			private set { _navigationContext = value; }
		}
		public ICommand NavigateToCommand
		{ get { return this.NavigationContext.NavigateToCommand; } }
		public void NavigateTo(Object arg)
		{ NavigateTo(arg, false); }
		public void NavigateTo(Object arg, Boolean ignoreKeyGestures)
		{
			// A null target is ignored. A target that resolves to no detail leaves the current
			// detail and the history unchanged, and OnNavigated is not called.
			if(arg == null)
				return;
			// Shift reroutes to OpenNewView before any resolution, so this document's current
			// detail and history stay unchanged.
			if(!ignoreKeyGestures && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
				OpenNewView(arg);
				return;
			}
			DetailViewModel detail = arg as DetailViewModel;
			if(detail == null)
				detail = GetDetailViewModelFor(arg, this.NavigationContext);
			if(detail != null) {
				CurrentDetailViewModel = detail;
				OnNavigated(arg);
			}
		}
		protected virtual Boolean IsViewModel(Object obj)
		{ return (obj is DetailViewModel); }
		protected virtual DetailViewModel GetDetailViewModelFor(Object obj, NavigationContext navigationContext)
		{
			return obj as DetailViewModel;
		}

		/// <summary>
		/// Called after each navigation that showed a detail, with the navigation target.
		/// </summary>
		protected virtual void OnNavigated(Object target)
		{ }

		protected Stack<Object> BackStack
		{
			get { return _backStack;  }
			private set { _backStack = value; }
		}
		protected Stack<Object> ForwardStack
		{
			get { return _forwardStack;  }
			private set { _forwardStack = value; }
		}
		public Boolean IsNavigating
		{
			get { return _navigating;  }
			private set { _navigating = value; }
		}
		public ICommand GoBackCommand
		{
			get { return _goBackCommand;  }
			private set { _goBackCommand = value; }
		}
		private Boolean CanGoBack()
		{ return (BackStack.Count > 0); }
		private void GoBack()
		{
			if(!CanGoBack())
				return;
			this.IsNavigating = true;
			try {
				// The detail being left becomes the first step forward. With no current detail,
				// nothing is pushed.
				if(CurrentDetailViewModel != null) {
					Object current = this.CurrentDetailViewModel;
					this.ForwardStack.Push(current);
				}
				Object node = BackStack.Pop();
				// NavigateTo runs while IsNavigating is true, so the setter does not push onto the
				// back stack or clear the forward stack.
				NavigateTo(node);
			} finally {
				this.IsNavigating = false;
			}
		}
		public ICommand GoForwardCommand
		{
			get { return _goForwardCommand;  }
			private set { _goForwardCommand = value; }
		}
		private Boolean CanGoForward()
		{ return (ForwardStack.Count > 0); }
		private void GoForward()
		{
			if(!CanGoForward())
				return;
			this.IsNavigating = true;
			try {
				if(CurrentDetailViewModel != null) {
					Object current = this.CurrentDetailViewModel;
					// Mirror of GoBack: the detail being left goes onto the back stack.
					this.BackStack.Push(current);
				}
				Object node = ForwardStack.Pop();
				NavigateTo(node);
			} finally {
				this.IsNavigating = false;
			}
		}
		public ICommand OpenNewViewCommand
		{
			get { return _openNewViewCommand;  }
			private set { _openNewViewCommand = value; }
		}
		
		protected virtual void OpenNewView(Object arg)
		{
			if(arg == null)
				return;
			DetailSurrogateViewModel surrogate;
			// The surrogate gets this document's lookup method, so it resolves targets the same
			// way this document does.
			surrogate = new DetailSurrogateViewModel(GetDetailViewModelFor);
			// Passing true skips the Shift check, so the new view shows the target instead of
			// opening yet another view.
			surrogate.NavigateTo(arg, true);
			// The new document inherits whether this one floats.
			surrogate.IsFloating = this.IsFloating;
			EnvironmentServices.DocumentManager.ShowDocument(surrogate);
		}

		public DetailViewModel CurrentDetailViewModel
		{
			get { return _currentDetailViewModel;  }
			set {
				// History is written only for a real change from an existing detail outside GoBack
				// and GoForward; the first detail and re-setting the same one add nothing. Setting
				// null after a detail still pushes that detail.
				if(_currentDetailViewModel != null && _currentDetailViewModel != value && !IsNavigating) {
					/*
					 * Update the back/forward history with the previous node.
					 */
					if(CurrentDetailViewModel != null) {
						Object current = this.CurrentDetailViewModel;
						this.BackStack.Push(current);
					}
					this.ForwardStack.Clear();
					// The stack counts changed, so WPF is asked to re-query CanExecute of
					// GoBackCommand and GoForwardCommand.
					CommandManager.InvalidateRequerySuggested();
				}
				_currentDetailViewModel = value;
				// Notification is raised on every assignment, including unchanged values.
				OnCurrentDetailViewModelChanged();
			}
		}
		protected virtual void OnCurrentDetailViewModelChanged()
		{ base.OnPropertyChanged("CurrentDetailViewModel"); }
	}
}
