using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the Param table (ECMA-335 II.22.33). A parameter of a method; sequence 0 is the return value.
    /// </summary>
    public class ParamRow : MetadataRow
    {
        [ConstantField(typeof(short))]
        public ParameterAttributes Flags { get; set; }

        public ushort Sequence { get; set; }

        public StringRef Name { get; set; }
    }
}
