/*
 * Lets code work with a list object whose type is not known at compile time: the constructor looks
 * up the list's public members once through reflection, and the other methods invoke them later.
 * The integer indexer named Item fixes the element type, and Add, Remove and Insert are looked up
 * with that exact type. Each operation checks its own MethodInfo and quietly does nothing when the
 * list lacks that member, so callers test CanAdd, CanRemove or CanInsert to learn whether a call
 * will take effect.
 */
using System;
using System.Reflection;

namespace Melravik.Controls
{
    internal class ReflectedListWrapper
    {
        internal ReflectedListWrapper(Object itemsSource)
        {
            if (itemsSource == null)
                throw new ArgumentNullException("itemsSource");
            this._itemsSource = itemsSource;

            Type type = itemsSource.GetType();

            // Only a public instance indexer with a single Int32 parameter counts; when none is
            // found every method field stays null and ItemType stays null, so every operation
            // becomes a no-op.
            PropertyInfo indexerProperty = type.GetProperty("Item",
                BindingFlags.Instance | BindingFlags.Public, null, null,
                new Type[] { typeof(Int32) }, null);
            if (indexerProperty != null)
            {
                // The getter's return type is the element type; for a list of strings it is
                // String, so Add is then looked up as Add(String).
                Type itemType = indexerProperty.GetGetMethod().ReturnType;
                this.ItemType = itemType;
                this._indexerGetterMethod = indexerProperty.GetGetMethod();
                this._addMethod = type.GetMethod("Add",
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { itemType }, null);
                this._removeMethod = type.GetMethod("Remove",
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { itemType }, null);
                this._removeAtMethod = type.GetMethod("RemoveAt",
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { typeof(Int32) }, null);
                this._insertMethod = type.GetMethod("Insert",
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { typeof(Int32), itemType }, null);
                this._moveMethod = type.GetMethod("Move",
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { typeof(Int32), typeof(Int32) }, null);
            }
        }

        private Object _itemsSource;
        private MethodInfo _indexerGetterMethod;

        private MethodInfo _addMethod;
        private MethodInfo _removeMethod;
        private MethodInfo _removeAtMethod;


        private MethodInfo _insertMethod;

        public Type ItemType { get; private set; }
        internal bool CanAdd
        {
            get { return this._addMethod != null; }
        }
        internal void Add(Object item)
        {
            if (this.CanAdd)
            {
                // Any exception the list throws here reaches the caller wrapped in a
                // TargetInvocationException, as with every reflected Invoke.
                this._addMethod.Invoke(this._itemsSource, new Object[] { item });
            }
        }
        internal bool CanRemove
        {
            get { return this._removeMethod != null; }
        }
        internal void Remove(Object item)
        {
            if (this.CanRemove)
            {
                this._removeMethod.Invoke(this._itemsSource, new Object[] { item });
            }
        }
        internal bool CanInsert
        {
            get { return this._insertMethod != null; }
        }
        internal void InsertAt(Int32 index, Object item)
        {
            if (this.CanInsert)
            {
                this._insertMethod.Invoke(this._itemsSource, new Object[] { index, item });
            }
        }


        private MethodInfo _moveMethod;

        internal void Move(Int32 sourceIndex, Int32 targetIndex)
        {
            // Equal indices return at once, so neither the list's own Move nor the fallback runs.
            if (sourceIndex == targetIndex)
                return;
            if (this._moveMethod != null)
            {
                this._moveMethod.Invoke(this._itemsSource, new Object[] { sourceIndex, targetIndex });
            }
            else if (this._indexerGetterMethod != null && this._removeAtMethod != null && this._insertMethod != null)
            {
                // Without a Move method the item is read, removed and reinserted; for [A, B, C],
                // Move(0, 2) reads A, leaves [B, C], then inserts at index 2 to give [B, C, A], so
                // the target index is applied after the removal.
                Object item = this._indexerGetterMethod.Invoke(this._itemsSource, new Object[] { sourceIndex });
                this._removeAtMethod.Invoke(this._itemsSource, new Object[] { sourceIndex });
                this._insertMethod.Invoke(this._itemsSource, new Object[] { targetIndex, item });
            }
        }
    }
}
