using System;
using Melravik.Environment;
using Melravik.Environment.Documents;
using Melravik.Environment.Services;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Settings;

namespace Melravik.PeInspector
{
	[ViewTypeAttribute(typeof(AssemblyAnalyzerView))]
	class DisassemblyHostViewModel: NavigationDocumentViewModel, IDisassemblyHost
	{
		TreeNodeViewModel                 _selectedNode;
		EventHandler                      _selectedNodeChanged;
				 AssemblyAnalyzerEditor   _editor;
		
		public DisassemblyHostViewModel(AssemblyAnalyzerEditor editor)
		{
			// DocumentManager, SettingsManager, UiService and ViewSettings all read through the
			// editor.
			if(editor == null)
				throw new ArgumentNullException("editor");
			Editor               = editor;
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







		
		public ViewSettings ViewSettings
		{ get { return Editor.ViewSettings; } }
	}
}
