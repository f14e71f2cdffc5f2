/*
 * Holds one event row with its flags, its name and its event type, and shows the row as the
 * event's name when given a metadata container.
 */
namespace Melravik.Mirror.CliMetadata.Tables
{
	using System.Reflection;

	public class EventRow : MetadataRow
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		EventAttributes eventFlags;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		StringRef name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		CodedIndex eventType;

		[ConstantField(typeof(short))]
		public EventAttributes EventFlags { get { return eventFlags; } set { eventFlags = value; } }

		public StringRef Name { get { return name; } set { name = value; } }

		[CodedIndex(CodedIndexType.TypeDefOrRef)]
		public CodedIndex EventType { get { return eventType; } set { eventType = value; } }
		/// <summary>
		/// The row stores only a reference to the name, so the text has to be looked up through the
		/// container that holds the string heap.
		/// </summary>
		public override string ToString(MetadataContainer container)
		{
			return container.GetString(Name);
		}
	}
}
