using System.IO;
using Melravik.Environment;
using Melravik.Mirror.PeFormat;

namespace Melravik.PeInspector.Reflection
{
    public partial class AssemblyAnalyzerEditor
    {
        /// <summary>
        /// Native and managed PE files open as PE documents.
        /// </summary>
        partial void OpenModule(string fileName, ref DocumentViewModel document)
        {
            // The shell sets the file name; the title is the file's name, as the tree's root node.
            document = new PeModuleViewModel(PeModule.Open(fileName)) { Title = UiString.FromString(Path.GetFileName(fileName)) };
        }
    }
}
