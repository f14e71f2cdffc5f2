/*
 * Accepts drops that carry a Type under the data format named by TypeFormat. When the base
 * placeholder does not handle the drop, it sets Content to a new instance of that type.
 */
using System;
using System.Windows;

namespace Melravik.Controls
{
    /// <summary>
    /// Extends DropPlaceholder to automatically create an instance of the DataType supplied.
    /// 
    /// A DragDropEffect of Copy is reported if the dragged object can provide a TypeFormat that indicates a type that is
    /// assignable to DataType.
    /// </summary>
    public class TypedDropPlaceholder : DropPlaceholder
    {
        public const String DefaultTypeFormatName = "ClrType";
        public static readonly DependencyProperty DataTypeProperty;
        public static readonly DependencyProperty TypeFormatProperty;

        static TypedDropPlaceholder()
        {
            DataTypeProperty = DependencyProperty.Register("DataType", typeof(Type), typeof(TypedDropPlaceholder),
                new PropertyMetadata(null));
            // TypeFormat defaults to ClrType; with a null TypeFormat every drag reports None, and
            // a drop returns false unless the base placeholder accepts it.
            TypeFormatProperty = DependencyProperty.Register("TypeFormat", typeof(String), typeof(TypedDropPlaceholder),
                new PropertyMetadata(DefaultTypeFormatName));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TypedDropPlaceholder),
                new FrameworkPropertyMetadata(typeof(TypedDropPlaceholder)));
        }

        public Type DataType
        {
            get { return (Type)GetValue(DataTypeProperty); }
            set { SetValue(DataTypeProperty, value); }
        }

        public String TypeFormat
        {
            get { return (String)GetValue(TypeFormatProperty); }
            set { SetValue(TypeFormatProperty, value); }
        }

        protected override DragDropEffects QueryDropEffect(IDataObject dataObject)
        {
            String clrTypeFormat = this.TypeFormat;
            if (clrTypeFormat != null)
            {
                Type type = dataObject.GetData(clrTypeFormat) as Type;
                if (type != null)
                {
                    Type acceptedType = this.DataType;
                    // A null DataType accepts any type; otherwise the dragged type must be
                    // assignable to DataType, so with DataType set to Control a Button type gives
                    // Copy and a String type gives None.
                    if (acceptedType == null || acceptedType.IsAssignableFrom(type))
                    {
                        return DragDropEffects.Copy;
                    }
                }
            }
            return DragDropEffects.None;
        }
        protected override Boolean CompleteDrop(IDataObject dataObject)
        {
            // The base placeholder gets the first chance; a Type is looked up and instantiated
            // only when the base declines the drop.
            if (base.CompleteDrop(dataObject))
                return true;
            String clrTypeFormat = this.TypeFormat;
            if (clrTypeFormat != null)
            {
                Type dataType = dataObject.GetData(clrTypeFormat) as Type;
                if (dataType != null)
                {
                    // Activator.CreateInstance calls the public parameterless constructor and
                    // throws if the type has none, for example when the type is abstract.
                    Object data = Activator.CreateInstance(dataType);
                    this.Content = data;
                    return true;
                }
            }
            return false;
        }
    }
}
