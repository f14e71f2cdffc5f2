using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Melravik.Environment;
using Melravik.Environment.Services;
using Melravik.PeInspector.Reflection.Disassembly;
using Melravik.PeInspector.Settings;

namespace Melravik.PeInspector.Reflection
{
    internal interface IDisassemblyHost
    {
        TreeNodeViewModel CreateMemberNode(MemberInfo member);
        MemberViewInfo GetMemberViewInfo(MemberInfo member);
        MethodDecompilation GetDisassemblyResult(MethodBase method);
        IEnumerable<MsilDependency> GetDependenciesOf(MethodBase method);
        string GetTypeReferenceText(Type type, MemberInfo context);
        /// <summary>
        /// Both overloads write through a caller-supplied ICodeWriter, so the caller picks the
        /// scope (whole assembly or one member) and the destination.
        /// </summary>
        void BuildSourceDocument(Assembly assembly, ICodeWriter codeWriter);
        void BuildSourceDocument(MemberInfo member, ICodeWriter codeWriter);
        string PromptSourceDocumentFileName(string baseName, FileType fileType);
        ViewSettings ViewSettings { get; }
        ICommand GoToMemberCommand { get; }
        ICommand OpenNewViewCommand { get; }
        IAssemblyListHost AssemblyListHost { get; }
        IDocumentManager DocumentManager { get; }
        ISettingsManager SettingsManager { get; }
        IUiService UiService { get; }
    }
}
