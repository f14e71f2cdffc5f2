using System.Collections.Generic;
using System.ComponentModel;

namespace Melravik.PeInspector
{
    /// <summary>
    /// A read-only list with a name, shown as a table: its columns are the properties of
    /// <typeparamref name="T"/>, even when the list is empty.
    /// </summary>
    internal class TypedBindingList<T> : BindingList<T>, ITypedList
    {
        private readonly UiString _listName;

        public TypedBindingList(IList<T> items, UiString listName)
            : base(items)
        {
            _listName = listName;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
        }

        /// <summary>
        /// The name is the table's heading.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return (string)_listName;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(typeof(T));
        }
    }
}
