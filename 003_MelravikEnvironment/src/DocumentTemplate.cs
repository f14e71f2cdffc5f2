using System;

namespace Melravik.Environment
{
    public class DocumentTemplate<TDocument> : DocumentTemplate
        where TDocument : DocumentViewModel, new()
    {
        public DocumentTemplate(UiString title)
        {
            // The title is required because Title returns it unchecked.
            if (title == null)
                throw new ArgumentNullException("title");

            _title = title;
        }

        public override UiString Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Each call returns a fresh instance built by the parameterless constructor; nothing is
        /// cached or shared.
        /// </summary>
        public override DocumentViewModel Instantiate()
        {
            return new TDocument();
        }

        private UiString _title;
    }
}
