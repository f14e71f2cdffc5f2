/*
 * Sets up the application host: merges view templates at startup, builds the main window, and
 * registers one analyzer editor that is also exported into the composition container. New
 * documents are created by that same editor.
 */
using Melravik.Environment.Hosting;
using Melravik.PeInspector.Reflection;
using System;
using System.Windows;

namespace AssemblyAnalyzer;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : EditorApplication
{
    protected override void OnStartup(StartupEventArgs e)
    {
        // Merged before base.OnStartup so the templates already exist in application resources
        // while base startup runs.
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Melravik.PeInspector;component/Reflection/ViewTemplates.xaml", UriKind.RelativeOrAbsolute) });
        base.OnStartup(e);
    }

    protected override EditorHostWindow CreateMainWindow()
    {
        return new EditorHostWindow() { Title = Messages.MainWindowTitle, UseLayoutRounding = true };
    }

    public AssemblyAnalyzerEditor AssemblyEditor { get; private set; }

    protected override void RegisterEditors()
    {
        var editor = new AssemblyAnalyzerEditor();

        // Exports this exact instance so composition imports receive the registered editor.
        System.ComponentModel.Composition.AttributedModelServices.ComposeExportedValue(Container, editor);

        this.AssemblyEditor = editor;

        RegisterEditor(editor);
    }

    protected override void RegisterDocumentTemplates()
    {
    }

    public override Melravik.Environment.DocumentViewModel CreateNewDocument()
    {
        // Depends on RegisterEditors having run; until then AssemblyEditor is null.
        return AssemblyEditor.CreateNew();
    }
}
