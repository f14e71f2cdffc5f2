/*
 * Base view model for the assembly analyzer document: it holds the editor, forwards its document
 * manager, settings manager, UI service and view settings, and tracks the selected tree node.
 * Setting SelectedNode stores the node, calls NavigateTo with the node's Target, then raises
 * SelectedNodeChanged and a "SelectedNode" property-change notice, in that order. Disassembly,
 * dependency lookup, source building, type naming and file-name prompting are left abstract for
 * derived classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Melravik.Environment;
using Melravik.Environment.Documents;
using Melravik.Environment.Services;
using Melravik.PeInspector.Reflection;
using Melravik.PeInspector.Reflection.Disassembly;
using Melravik.PeInspector.Settings;

namespace Melravik.PeInspector
{
	// Abstract: it implements the services read through the editor and navigation; the
	// AssemblyAnalyzerDocumentViewModel implements the rest of IDisassemblyHost.
	[ViewTypeAttribute(typeof(AssemblyAnalyzerView))]
	abstract class DisassemblyHostViewModel: NavigationDocumentViewModel, IDisassemblyHost
	{
		TreeNodeViewModel                 _selectedNode;
		EventHandler                      _selectedNodeChanged;
				 AssemblyAnalyzerEditor   _editor;
		
		/// <summary>
		/// A null editor throws ArgumentNullException, and the private setter is only assigned
		/// here, so Editor stays non-null and the forwarding properties below can read it without
		/// checks.
		/// </summary>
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
				// The node is stored before navigating and notifying, so code run during
				// NavigateTo or by event handlers reads the new node.
				_selectedNode = value;
				// Clearing the selection navigates to null, which does nothing, so the current
				// detail stays shown.
				Object target = (value == null) ? null : value.Target;
				NavigateTo(target);
				OnSelectedNodeChanged();
			}
		}
		/// <summary>
		/// Explicit accessors over a private delegate field let OnSelectedNodeChanged test the
		/// field for null and invoke it directly.
		/// </summary>
		public event EventHandler SelectedNodeChanged
		{
			add		  { _selectedNodeChanged += value; }
			remove	{ _selectedNodeChanged -= value; }
		}
		/// <summary>
		/// An override that skips the base call stops both the event and the "SelectedNode"
		/// property-change notice.
		/// </summary>
		protected virtual void OnSelectedNodeChanged()
		{
			if(_selectedNodeChanged != null)
				_selectedNodeChanged(this, EventArgs.Empty);
			base.OnPropertyChanged("SelectedNode");
		}







		
		public ViewSettings ViewSettings
		{ get { return Editor.ViewSettings; } }
		
		public abstract TreeNodeViewModel CreateMemberNode(MemberInfo member);
		public abstract MemberViewInfo GetMemberViewInfo(MemberInfo member);
		public abstract MethodDecompilation GetDisassemblyResult(MethodBase method);
		public abstract IEnumerable<MsilDependency> GetDependenciesOf(MethodBase method);
		public abstract String GetTypeReferenceText(Type type, MemberInfo context);
		public abstract void BuildSourceDocument(Assembly assembly, ICodeWriter codeWriter);
		public abstract void BuildSourceDocument(MemberInfo member, ICodeWriter codeWriter);
		public abstract String PromptSourceDocumentFileName(String baseName, FileType fileType);
		public abstract ICommand GoToMemberCommand { get; }
		public abstract IAssemblyListHost AssemblyListHost { get; }
	}
}
