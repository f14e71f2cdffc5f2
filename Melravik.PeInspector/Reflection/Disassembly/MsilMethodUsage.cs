namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// How a member depends on a method.
    /// </summary>
    public enum MsilMethodUsage
    {
        /// <summary>The method is called (call, callvirt, newobj, or an attribute's constructor).</summary>
        Invoke,
        /// <summary>The dependent method overrides the method.</summary>
        Overrides,
        /// <summary>A pointer to the method is loaded (ldftn, ldvirtftn, ldtoken).</summary>
        Reference
    }
}
