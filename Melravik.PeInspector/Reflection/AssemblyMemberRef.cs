namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A favorite as it is saved with an assembly list: the assembly's display name and, for a
    /// member, its metadata token in that assembly (0 for the assembly itself).
    /// </summary>
    public class AssemblyMemberRef
    {
        public string AssemblyDisplayName { get; set; }

        public int MemberToken { get; set; }
    }
}
