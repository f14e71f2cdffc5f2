using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Input;
using Melravik.Environment;
using Melravik.Environment.Services;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Base of the documents that browse an assembly list (the list document and the documents
    /// that show one member on its own): the services of <see cref="IDisassemblyHost"/> over the
    /// list's host. AssemblyAnalyzerDocumentViewModel.MetadataHost.cs adds the member pages.
    /// </summary>
    internal partial class AssemblyAnalyzerDocumentViewModel : DisassemblyHostViewModel
    {
        private readonly IAssemblyListHost _assemblyListHost;

        /// <summary>
        /// A null <paramref name="assemblyListHost"/> means that the document is the host itself,
        /// as the list document is.
        /// </summary>
        public AssemblyAnalyzerDocumentViewModel(AssemblyAnalyzerEditor editor, IAssemblyListHost assemblyListHost)
            : base(editor)
        {
            _assemblyListHost = assemblyListHost;
        }

        public override IAssemblyListHost AssemblyListHost
        {
            get { return _assemblyListHost ?? (IAssemblyListHost)this; }
        }

        public override ICommand GoToMemberCommand
        {
            get { return NavigateToCommand; }
        }

        public override TreeNodeViewModel CreateMemberNode(MemberInfo member)
        {
            return TypeTreeViewModel.CreateMemberNode(member);
        }

        public override MemberViewInfo GetMemberViewInfo(MemberInfo member)
        {
            return MemberViewInfo.GetMemberViewInfo(member);
        }

        /// <summary>
        /// Also answers assemblies, namespace scopes and other navigation targets; never null.
        /// </summary>
        public MemberViewInfo GetMemberViewInfo(object member)
        {
            return MemberViewInfo.GetMemberViewInfo(member);
        }

        public override MethodDecompilation GetDisassemblyResult(MethodBase method)
        {
            return MsilDecompiler.Decompile(method);
        }

        public override IEnumerable<MsilDependency> GetDependenciesOf(MethodBase method)
        {
            return AssemblyListHost.DependencyIndex.GetDependenciesOf(new ModuleMemberReference(method), null);
        }

        public override string GetTypeReferenceText(Type type, MemberInfo context)
        {
            return CSharpDocumentBuilder.GetTypeReferenceText(type, context);
        }

        public override void BuildSourceDocument(Assembly assembly, ICodeWriter codeWriter)
        {
            new CSharpDocumentBuilder(codeWriter, null, GetDisassemblyResult).WriteAssemblyDeclaration(assembly);
        }

        public override void BuildSourceDocument(MemberInfo member, ICodeWriter codeWriter)
        {
            new CSharpDocumentBuilder(codeWriter, member, GetDisassemblyResult).WriteMemberDeclaration(member);
        }

        /// <summary>
        /// Asks where to save a document of the type; null when the dialog is cancelled.
        /// </summary>
        public override string PromptSourceDocumentFileName(string baseName, FileType fileType)
        {
            return UiService.ShowSaveFileDialog(new FileDialogOptions
            {
                FileTypes = new[] { fileType },
                SelectedFileType = fileType,
                InitialFileName = baseName + fileType.DefaultExtension
            });
        }

        /// <summary>
        /// The .baml entry of the assembly's compiled markup (the "&lt;simple name&gt;.g.resources"
        /// resource) whose file name is the type's name, lower-cased as the markup compiler
        /// stores it (markup files are named after their x:Class); null when there is none.
        /// </summary>
        public Stream GetTypeBamlStream(Type type)
        {
            var resourceStream = type.Assembly.GetManifestResourceStream(type.Assembly.GetName().Name + ".g.resources");
            if (resourceStream == null)
                return null;

            var fileName = type.Name.ToLowerInvariant() + ".baml";
            using (var reader = new ResourceReader(resourceStream))
            {
                // The enumerator reads an entry's data only when its Value is asked for.
                var entry = reader.GetEnumerator();
                while (entry.MoveNext())
                {
                    if (Path.GetFileName((string)entry.Key) == fileName)
                        return (Stream)entry.Value;
                }
            }
            return null;
        }
    }
}
