using System;
using System.Windows.Input;
using System.Collections.Generic;
using Melravik.Core;
using Melravik.Environment;
using Melravik.Environment.Services;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Settings;

namespace Melravik.PeInspector
{
	[ViewTypeAttribute(typeof(AssemblyAnalyzerView))]
	class DisassemblyHostViewModel: DocumentViewModel, IDisassemblyHost
	{
		TreeNodeViewModel                 _selectedNode;
		EventHandler                      _selectedNodeChanged;
		DetailViewModel                   _currentDetailViewModel;
				 AssemblyAnalyzerEditor   _editor;
				 NavigationContext        _navigationContext;
		Stack<Object>                     _backStack;
		Stack<Object>                     _forwardStack;
		Boolean                           _navigating;
		ICommand                          _goBackCommand;
		ICommand                          _goForwardCommand;
		ICommand                          _openNewViewCommand;
		
		public DisassemblyHostViewModel(AssemblyAnalyzerEditor editor)
		{
			// DocumentManager, SettingsManager, UiService and ViewSettings all read through the
			// editor.
			if(editor == null)
				throw new ArgumentNullException("editor");
			Editor               = editor;
			NavigationContext    = new NavigationContext(new DelegatedCommand(NavigateTo));
			BackStack            = new Stack<Object>();
			ForwardStack         = new Stack<Object>();
			GoBackCommand        = new DelegatedCommand(GoBack, CanGoBack);
			GoForwardCommand     = new DelegatedCommand(GoForward, CanGoForward);
			OpenNewViewCommand   = new DelegatedCommand(OpenNewView);
		}
		
		public AssemblyAnalyzerEditor Editor
		{
			get { return _editor;  }
			private set { _editor = value; }
		}
		public IDocumentManager DocumentManager
		{ get { return Editor.DocumentManager; } }
		public ISettingsManager SettingsManager
		{ get { return Editor.SettingsManager; } }
		public IUiService UiService
		{ get { return Editor.UiService; } }
		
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
			if(arg == null)
				return;
			// Holding Shift opens the item in a separate view instead. The surrogate passes
			// ignoreKeyGestures = true so it shows the item itself rather than opening yet another
			// view.
			if(!ignoreKeyGestures && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
				OpenNewView(arg);
				return;
			}
			DetailViewModel detail = arg as DetailViewModel;
			// Targets that resolve to null leave the current detail and the history unchanged.
			if(detail == null)
				detail = GetDetailViewModelFor(arg, this.NavigationContext);
			if(detail != null)
				CurrentDetailViewModel = detail;
		}
		protected virtual Boolean IsViewModel(Object obj)
		{ return (obj is DetailViewModel); }
		/// <summary>
		/// The base only accepts items that already are a DetailViewModel; derived hosts map other
		/// targets here.
		/// </summary>
		protected virtual DetailViewModel GetDetailViewModelFor(Object obj, NavigationContext navigationContext)
		{
			DetailViewModel retVal;
			retVal = (obj as DetailViewModel);
      return (retVal);
		}







		public TreeNodeViewModel SelectedNode
		{
			get { return _selectedNode;  }
			set {
				_selectedNode = value;
				// Clearing the selection navigates to null, which does nothing, so the current
				// detail stays shown.
				Object target = (value == null) ? null : value.Target;
				NavigateTo(target);
				OnSelectedNodeChanged();
			}
		}
		public event EventHandler SelectedNodeChanged
		{
			add		  { _selectedNodeChanged += value; }
			remove	{ _selectedNodeChanged -= value; }
		}
		protected virtual void OnSelectedNodeChanged()
		{
			if(_selectedNodeChanged != null)
				_selectedNodeChanged(this, EventArgs.Empty);
			base.OnPropertyChanged("SelectedNode");
		}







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
			// Suppresses the history update in the CurrentDetailViewModel setter; finally restores
			// it even if NavigateTo throws.
			this.IsNavigating = true;
			try {
				if(CurrentDetailViewModel != null) {
					Object current = this.CurrentDetailViewModel;
					this.ForwardStack.Push(current);
				}
				Object node = BackStack.Pop();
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
			// The surrogate gets this host's resolver, so an overridden GetDetailViewModelFor also
			// applies in the new view.
			surrogate = new DetailSurrogateViewModel(Editor, GetDetailViewModelFor);
			surrogate.NavigateTo(arg, true);
			surrogate.IsFloating = this.IsFloating;
			DocumentManager.ShowDocument(surrogate);
		}

		public DetailViewModel CurrentDetailViewModel
		{
			get { return _currentDetailViewModel;  }
			set {
				// History is recorded only for a real change outside back/forward. The first
				// assignment (from null) and re-setting the same item push nothing, and
				// GoBack/GoForward set IsNavigating so they can move entries between the stacks
				// themselves.
				if(_currentDetailViewModel != null && _currentDetailViewModel != value && !IsNavigating) {
					/*
					 * Update the back/forward history with the previous node.
					 */
					if(CurrentDetailViewModel != null) {
						Object current = this.CurrentDetailViewModel;
						this.BackStack.Push(current);
					}
					// A new visit starts a fresh branch, so the forward entries can no longer be
					// reached.
					this.ForwardStack.Clear();
					// WPF only re-evaluates CanGoBack/CanGoForward when asked, so the toolbar
					// buttons would otherwise keep their old enabled state.
					CommandManager.InvalidateRequerySuggested();
				}
				_currentDetailViewModel = value;
				OnCurrentDetailViewModelChanged();
			}
		}
		protected virtual void OnCurrentDetailViewModelChanged()
		{ base.OnPropertyChanged("CurrentDetailViewModel"); }
		
		public ViewSettings ViewSettings
		{ get { return Editor.ViewSettings; } }
	}
}
