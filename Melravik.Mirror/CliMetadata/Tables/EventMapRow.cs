/*
 * Holds one event map row, which links an owning type definition to its events through two indexes
 * whose target tables are set by attributes.
 */
namespace Melravik.Mirror.CliMetadata.Tables
{
	public class EventMapRow : MetadataRow
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		CodedIndex parent;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		CodedIndex eventList;

		[SimpleIndex(MetadataTableNumber.TypeDef)]
		public CodedIndex Parent { get { return parent; } set { parent = value; } }

		/// <summary>
		/// In CLI metadata this index marks the first event in the run that the Parent type owns.
		/// </summary>
		[SimpleIndex(MetadataTableNumber.Event)]
		public CodedIndex EventList { get { return eventList; } set { eventList = value; } }
	}
}
