using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The owner-to-children relation that a list column sets up (ECMA-335 II.22): an owner row's
    /// children run from the row its list column names up to the row before the one the next
    /// owner's list column names, or to the end of the child table for the last owner. For
    /// example, TypeDef.MethodList gives each type its methods.
    /// </summary>
    public class MetadataListRelation<TOwner, TChild>
        where TOwner : MetadataRow, new()
        where TChild : MetadataRow, new()
    {
        private readonly MetadataTable<TOwner> owners;
        private readonly Func<TOwner, CodedIndex> listColumn;
        private readonly MetadataTable<TChild> children;

        public MetadataListRelation(MetadataTable<TOwner> owners, Func<TOwner, CodedIndex> listColumn, MetadataTable<TChild> children)
        {
            if (owners == null) throw new ArgumentNullException("owners");
            if (listColumn == null) throw new ArgumentNullException("listColumn");
            if (children == null) throw new ArgumentNullException("children");
            this.owners = owners;
            this.listColumn = listColumn;
            this.children = children;
        }

        private int ListStart(int ownerIndex)
        {
            return ownerIndex < this.owners.RowCount ? this.listColumn(this.owners[ownerIndex]).RowNumber : this.children.RowCount + 1;
        }

        /// <summary>
        /// Returns the children of the owner row (1-based). A list value past the child table, as
        /// an owner without children at the end of the table has, gives an empty run.
        /// </summary>
        public MetadataRowRange<TChild> GetChildRangeFor(int ownerRowNumber)
        {
            if (ownerRowNumber < 1 || ownerRowNumber > this.owners.RowCount)
                throw new ArgumentOutOfRangeException("ownerRowNumber", ownerRowNumber, null);
            int first = Math.Max(1, ListStart(ownerRowNumber - 1));
            int end = Math.Min(this.children.RowCount + 1, ListStart(ownerRowNumber));
            return new MetadataRowRange<TChild>(this.children, first, Math.Max(0, end - first));
        }

        /// <summary>
        /// Returns the owner row (1-based) whose children include the child row, or 0 when no
        /// owner has it. List columns never decrease, so the owner is the last row whose list
        /// starts at or before the child; owners with empty runs before it are passed over.
        /// </summary>
        public int FindOwnerRowNumber(int childRowNumber)
        {
            if (childRowNumber < 1 || childRowNumber > this.children.RowCount)
                return 0;
            int low = 0, high = this.owners.RowCount - 1, found = -1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                if (ListStart(middle) <= childRowNumber)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                    high = middle - 1;
            }
            return found + 1;
        }
    }
}
