/*
 * Sets up a file dialog from FileDialogOptions, shows it modally over the application's main
 * window, and writes the chosen file type back into the options. Both public methods share
 * ShowDialog and report a cancelled dialog as null; the open dialog stores its names in the
 * options, the save dialog returns its single path.
 */
using System;
using System.Linq;
using System.Windows;
using Melravik.Environment.Services;
using Microsoft.Win32;

namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// The file dialogs, owned by the main window.
    /// </summary>
    internal class UiService : IUiService
    {
        public FileDialogOptions ShowOpenFileDialog(FileDialogOptions options)
        {
            var dialog = new OpenFileDialog { Multiselect = options.AllowMultiple };
            options.FileNames = ShowDialog(dialog, options) ? dialog.FileNames : null;
            return options;
        }

        public string ShowSaveFileDialog(FileDialogOptions options)
        {
            var dialog = new SaveFileDialog();
            return ShowDialog(dialog, options) ? dialog.FileName : null;
        }

        private static bool ShowDialog(FileDialog dialog, FileDialogOptions options)
        {
            var fileTypes = options.FileTypes ?? new FileType[0];
            dialog.Title = (string)options.Title;
            dialog.InitialDirectory = options.InitialDirectory;
            dialog.FileName = options.InitialFileName;
            // A type named Text with patterns *.txt and *.log gives "Text
            // (*.txt;*.log)|*.txt;*.log"; several types are joined with "|".
            dialog.Filter = string.Join("|", fileTypes.Select(fileType =>
                string.Format("{0} ({1})|{1}", fileType.Name, string.Join(";", fileType.Patterns))));
            // FilterIndex counts from 1.
            dialog.FilterIndex = Array.IndexOf(fileTypes, options.SelectedFileType) + 1;
            if (options.SelectedFileType != null)
                dialog.DefaultExt = options.SelectedFileType.DefaultExtension;
            else if (fileTypes.Length > 0)
                dialog.DefaultExt = fileTypes[0].DefaultExtension;

            // Without a running application there is no owner window.
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (dialog.ShowDialog(owner) != true)
                return false;

            // The range check keeps an index outside the list, such as when no types were given,
            // from being read.
            if (dialog.FilterIndex > 0 && dialog.FilterIndex <= fileTypes.Length)
                options.SelectedFileType = fileTypes[dialog.FilterIndex - 1];
            return true;
        }
    }
}
