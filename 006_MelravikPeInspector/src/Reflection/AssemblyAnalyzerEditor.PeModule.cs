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
            document = new PeModuleViewModel(PeModule.Open(fileName));
        }
    }
}
