/*
 * Keeps the most-recently-opened document list, backed by the general settings. The list is loaded
 * from settings on first access, and each opened document is moved to the front before the whole
 * list is written back.
 */
using Melravik.Environment.Hosting.Settings;
using Melravik.Environment.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Melravik.Environment.Hosting.Services
{
    internal class RecentDocumentService : ServiceObjectBase
    {
        public RecentDocumentService()
        {
            _recentDocuments = new ObservableCollection<RecentDocumentEntry>();
            // Loading waits until RecentDocuments is first read, and afterwards the same
            // collection is returned every time.
            _recentDocumentsLazy = new Lazy<IEnumerable<RecentDocumentEntry>>(LoadRecentDocuments);
        }

        private IEnumerable<RecentDocumentEntry> LoadRecentDocuments()
        {
            var recentFiles = EnvironmentServices.SettingsManager.GetSettings<GeneralSettings>()
                .RecentDocumentList;
            if (recentFiles != null)
            {
                foreach (var file in recentFiles)
                {
                    // Paths whose files no longer exist are dropped from memory, but settings keep
                    // them until the next OnOpenDocument saves.
                    if (File.Exists(file))
                    {
                        var entry = new RecentDocumentEntry(file);
                        _recentDocuments.Add(entry);
                    }
                }
            }
            return _recentDocuments;
        }

        public IEnumerable<RecentDocumentEntry> RecentDocuments
        {
            get { return _recentDocumentsLazy.Value; }
        }

        private RecentDocumentEntry FindEntryForPath(string documentPath)
        {
            if (documentPath == null)
                throw new ArgumentNullException("documentPath");

            // Going through RecentDocuments forces the lazy load, so the collection is filled from
            // settings before OnOpenDocument changes it; otherwise loaded entries would be
            // appended after the inserted one.
            foreach (var entry in RecentDocuments)
            {
                // String equality here is ordinal and case-sensitive, so paths that differ only in
                // case make separate entries.
                if (entry.DocumentPath == documentPath)
                    return entry;
            }
            return null;
        }

        public void OnOpenDocument(string documentPath)
        {
            // Find it in our list already.
            var item = FindEntryForPath(documentPath);
            if (item != null)
            {
                _recentDocuments.Remove(item);
            }
            else
            {
                item = new RecentDocumentEntry(documentPath);
            }
            // This moves or adds the path to the front: with [a, b, c], opening c gives [c, a, b],
            // and opening d gives [d, a, b, c].
            _recentDocuments.Insert(0, item);

            var entryPaths = new List<string>(_recentDocuments.Count);
            foreach (var entry in RecentDocuments)
            {
                entryPaths.Add(entry.DocumentPath);
            }

            var generalSettings = EnvironmentServices.SettingsManager.GetSettings<GeneralSettings>();
            // The saved array is the full in-memory list in display order.
            generalSettings.RecentDocumentList = entryPaths.ToArray();
            generalSettings.Save();
        }

        private ObservableCollection<RecentDocumentEntry> _recentDocuments;
        private Lazy<IEnumerable<RecentDocumentEntry>> _recentDocumentsLazy;
    }
}
