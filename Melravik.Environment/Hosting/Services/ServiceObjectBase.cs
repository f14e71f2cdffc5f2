namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// The protected constructor means only derived services can be created.
    /// </summary>
    internal class ServiceObjectBase : NotifierObject
    {
        protected ServiceObjectBase() { }

        protected ServiceObjectBase(EditorApplication editorApplication)
        {
            EditorApplication = editorApplication;
        }

        /// <summary>
        /// The application the service belongs to; null for services made without one.
        /// </summary>
        protected IEditorApplication EditorApplication { get; private set; }
    }
}
