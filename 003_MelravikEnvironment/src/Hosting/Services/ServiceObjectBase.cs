namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// The protected constructor means only derived services can be created.
    /// </summary>
    internal class ServiceObjectBase : NotifierObject
    {
        protected ServiceObjectBase() { }
    }
}
