using System;
using System.Windows;
using System.Windows.Controls;

namespace Melravik.Controls
{
    /// <summary>
    /// Defines a data template selector that uses a delegate method to select the proper template for a value.
    /// This is handy for situations where the the events do not match up precisely with the default
    /// tempalte selection behavior; i.e. a content presenter cannot make use of object type specific content
    /// templates.
    /// </summary>
    public class DelegatedTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A null delegate is rejected here, so SelectTemplate can call it without a check.
        /// </summary>
        public DelegatedTemplateSelector(Func<Type, DataTemplate> selectorDelegate)
        {
            if (selectorDelegate == null)
                throw new ArgumentNullException("selectorDelegate");
            this.SelectorDelegate = selectorDelegate;
        }
        public Func<Type, DataTemplate> SelectorDelegate { get; private set; }
        /// <summary>
        /// The delegate receives the item's runtime type, not the item itself. Null items skip the
        /// delegate, and a null result falls back to the base selector.
        /// </summary>
        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            DataTemplate template = null;
            if (item != null)
            {
                Type itemType = item.GetType();
                template = SelectorDelegate(itemType);
            }
            if (template == null)
            {
                template = base.SelectTemplate(item, container);
            }
            return template;
        }
    }
}
