using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Melravik.Environment;
using Melravik.Environment.Services;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Settings;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The analyzer's editor: it creates assembly list documents, opens saved lists and opens PE
    /// files (.dll, .exe) as PE documents. It also holds the file types and the icons of the
    /// analyzer's documents.
    /// </summary>
    public partial class AssemblyAnalyzerEditor : DocumentEditor
    {
        public static readonly FileType AssemblyListFileType = new FileType(UiString.FromString(Messages.AssemblyListFileType), new[] { "*.asmlist" });
        public static readonly FileType AssemblyFileType = new FileType(UiString.FromString(Messages.AssemblyFileType), new[] { "*.dll", "*.exe" });
        /// <summary>
        /// The native listing of a disassembled procedure.
        /// </summary>
        public static readonly FileType AssemblyListingFileType = new FileType(UiString.FromString(Messages.AssemblyListingFileType), new[] { "*.asm" });
        public static readonly FileType CSharpFileType = new FileType(UiString.FromString(Messages.CSharpFileType), new[] { "*.cs" });
        public static readonly FileType MsilFileType = new FileType(UiString.FromString(Messages.MsilFileType), new[] { "*.il" });
        public static readonly FileType XamlFileType = new FileType(UiString.FromString(Messages.XamlFileType), new[] { "*.xaml" });

        private static readonly IImageProvider _metadataIconProvider = new MetadataImageProvider();

        /// <summary>
        /// The icons of metadata (keys of <see cref="MetadataIconKeys"/>) and of the analyzer's
        /// other nodes and tabs (keys of <see cref="ImageKeys"/>).
        /// </summary>
        public static IImageProvider MetadataIconProvider
        {
            get { return _metadataIconProvider; }
        }

        /// <summary>
        /// The icon that the shell shows for the file; null when the file has none.
        /// </summary>
        public static ImageSource GetIconForModule(string fileName)
        {
            using (var icon = Icon.ExtractAssociatedIcon(fileName))
            {
                if (icon == null)
                    return null;
                var image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16));
                image.Freeze();
                return image;
            }
        }

        public ViewSettings ViewSettings
        {
            get { return SettingsManager.GetSettings<ViewSettings>(); }
        }

        public override IEnumerable<FileType> FileTypes
        {
            get { return new[] { AssemblyListFileType, AssemblyFileType }; }
        }

        /// <summary>
        /// A new, empty assembly list, read through a load context of its own.
        /// </summary>
        public override DocumentViewModel CreateNew()
        {
            var assemblyList = new AssemblyList();
            assemblyList.Attach(CreateLoadContext());
            return new AssemblyListDocumentViewModel(this, assemblyList);
        }

        /// <summary>
        /// Opens a saved assembly list, with its favorites, or a PE file.
        /// </summary>
        public override DocumentViewModel OpenDocument(string fileName, FileType fileType)
        {
            if (fileType == AssemblyListFileType)
                return OpenAssemblyList(fileName);

            DocumentViewModel document = null;
            OpenModule(fileName, ref document);
            return document;
        }

        /// <summary>
        /// Opens the PE file as a PE document (AssemblyAnalyzerEditor.PeModule.cs).
        /// </summary>
        partial void OpenModule(string fileName, ref DocumentViewModel document);

        private static MirrorLoadContext CreateLoadContext()
        {
            return new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location));
        }

        private DocumentViewModel OpenAssemblyList(string fileName)
        {
            AssemblyList assemblyList;
            using (var stream = File.OpenRead(fileName))
                assemblyList = (AssemblyList)new XmlSerializer(typeof(AssemblyList)).Deserialize(stream);
            assemblyList.Attach(CreateLoadContext());

            var document = new AssemblyListDocumentViewModel(this, assemblyList);
            document.Title = UiString.FromString(Path.GetFileNameWithoutExtension(fileName));
            // Each favorite names its assembly by display name and its member by token (0 for the
            // assembly itself); one whose assembly is no longer in the list is dropped.
            foreach (var favorite in assemblyList.Favorites ?? new AssemblyMemberRef[0])
            {
                var assembly = assemblyList.Assemblies.FirstOrDefault(a => a.FullName == favorite.AssemblyDisplayName);
                if (assembly == null)
                    continue;
                if (favorite.MemberToken == 0)
                {
                    document.AddFavorite(assembly);
                    continue;
                }
                document.AddFavorite(assembly.ManifestModule.ResolveMember(favorite.MemberToken));
            }
            // Replaying the assemblies and favorites marked the document as changed.
            document.IsDirty = false;
            return document;
        }
    }
}
