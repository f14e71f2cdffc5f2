/*
 * Pairs a display title with a factory for new documents; the generic form fixes the title at
 * construction and makes each document with the type's parameterless constructor.
 */
using System;

namespace Melravik.Environment
{
    /// <summary>
    /// A kind of new document that the File/New menu offers.
    /// </summary>
    public abstract class DocumentTemplate
    {
        public abstract UiString Title { get; }

        public abstract DocumentViewModel Instantiate();
    }

    public class DocumentTemplate<TDocument> : DocumentTemplate
        where TDocument : DocumentViewModel, new()
    {
        public DocumentTemplate(UiString title)
        {
            // A null title is rejected here, so Title never returns null.
            if (title == null)
                throw new ArgumentNullException("title");

            _title = title;
        }

        public override UiString Title
        {
            get { return _title; }
        }

        public override DocumentViewModel Instantiate()
        {
            return new TDocument();
        }

        private UiString _title;
    }
}
