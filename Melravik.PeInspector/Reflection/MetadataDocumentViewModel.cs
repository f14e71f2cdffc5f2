namespace Melravik.PeInspector.Reflection
{
    internal class MetadataDocumentViewModel : AssemblyAnalyzerDocumentViewModel
    {
        public MetadataDocumentViewModel(
            AssemblyAnalyzerEditor editor,
            IAssemblyListHost assemblyListHost) : base(editor, assemblyListHost)
        {
        }

        /// <summary>
        /// Runs on each selection change; base handling goes first, then the title follows the new
        /// item.
        /// </summary>
        protected override void OnCurrentDetailViewModelChanged()
        {
            base.OnCurrentDetailViewModelChanged();

            // Set the title to the heading of the selected member
            string title = null;
            if (CurrentDetailViewModel != null)
            {
                // The page's Content is the member (or assembly, namespace) it shows.
                title = GetMemberViewInfo(CurrentDetailViewModel.Content).Heading;
            }
            // A null title clears the previous heading when nothing is selected.
            Title = UiString.FromString(title);
        }
    }
}
