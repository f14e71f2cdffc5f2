/*
 * Lets an element accept dragged files. Drag-over offers a copy effect only when file-drop data is
 * present and no earlier handler has claimed the event. A drop hands each path, in order, to the
 * application's OpenDocumentFromFile.
 */
using System.Windows;
using System;

namespace Melravik.Environment.Hosting
{
	public class FileDropBehavior : DropBehavior
	{
		/// <summary>
		/// Initializes a new instance of FileDropBehavior.
		/// </summary>
		public FileDropBehavior(IEditorApplication application)
		{
			if (application == null) throw new ArgumentNullException("application");
			Application = application;
		}

		/// <summary>
		/// Gets the EditorApplication.
		/// </summary>
		public IEditorApplication Application { get; private set; }
		
		protected override void OnDragOver(FrameworkElement element, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop) && !e.Handled)
			{
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		protected override void OnDrop(FrameworkElement element, DragEventArgs e)
		{
			// GetData returns null when no file-drop data is present, so such a drop opens
			// nothing.
			var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (fileNames != null)
			{
				OnDropFiles(fileNames);
			}
		}

		internal void OnDropFiles(string[] fileNames)
		{
			foreach (var fileName in fileNames)
			{
				Application.OpenDocumentFromFile(fileName);
			}
		}
	}
}
