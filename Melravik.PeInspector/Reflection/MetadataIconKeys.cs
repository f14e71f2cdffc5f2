/*
 * Supplies the string keys that name kinds of metadata element, such as namespaces, types, members
 * and assemblies. Most kinds have a base key plus variants built by appending an access suffix
 * such as "_private", "_family" or "_assembly". The class holds only static strings, and each
 * variant is computed from its base key when the type is initialized.
 */
namespace Melravik.PeInspector.Reflection
{
    public static class MetadataIconKeys
    {
        /// <summary>
        /// Static readonly fields are initialized in textual order, so a base key must stay above
        /// every field derived from it; moving Type above Class would leave Type null.
        /// </summary>
        public static readonly string Namespace = "Namespace";
        public static readonly string Assembly = "assembly";
        public static readonly string Class = "class";
        /// <summary>
        /// Type reuses the class key, so both hold "class".
        /// </summary>
        public static readonly string Type = Class;
        /// <summary>
        /// Variant keys join the base key and a suffix; for example, Class plus "_private" gives
        /// "class_private".
        /// </summary>
        public static readonly string PrivateClass = Class+"_private";
        public static readonly string FamilyClass = Class+"_family";
        public static readonly string AssemblyClass = Class+"_assembly";
        public static readonly string Interface = "interface";
        public static readonly string PrivateInterface = Interface+"_private";
        public static readonly string FamilyInterface = Interface+"_family";
        public static readonly string AssemblyInterface = Interface+"_assembly";
        public static readonly string Enum = "enum";
        public static readonly string PrivateEnum = Enum+"_private";
        public static readonly string FamilyEnum = Enum+"_family";
        public static readonly string AssemblyEnum = Enum+"_assembly";
        public static readonly string Struct = "struct";
        public static readonly string PrivateStruct = Struct+"_private";
        public static readonly string FamilyStruct = Struct+"_family";
        public static readonly string AssemblyStruct = Struct+"_assembly";
        public static readonly string Delegate = "delegate";
        /// <summary>
        /// PrivateDelegate takes the bare delegate key with no suffix, so it holds the same value
        /// as Delegate, "delegate".
        /// </summary>
        public static readonly string PrivateDelegate = Delegate;
        public static readonly string FamilyDelegate = Delegate + "_family";
        public static readonly string AssemblyDelegate = Delegate + "_assembly";
        public static readonly string Method = "method";
        public static readonly string PrivateMethod = Method+"_private";
        public static readonly string FamilyMethod = Method+"_family";
        public static readonly string AssemblyMethod = Method+"_assembly";
        public static readonly string Event = "event";
        public static readonly string PrivateEvent = Event+"_private";
        public static readonly string FamilyEvent = Event+"_family";
        public static readonly string AssemblyEvent = Event+"_assembly";
        public static readonly string Field = "field";
        public static readonly string PrivateField = Field+"_private";
        public static readonly string FamilyField = Field+"_family";
        public static readonly string AssemblyField = Field+"_assembly";
        public static readonly string Property = "property";
        public static readonly string PrivateProperty = Property+"_private";
        public static readonly string FamilyProperty = Property+"_family";
        /// <summary>
        /// The keys are case-sensitive literals, so Namespace's capitalised "Namespace" differs
        /// from the lowercase style of the others.
        /// </summary>
        public static readonly string AssemblyProperty = Property+"_assembly";
    }
}
