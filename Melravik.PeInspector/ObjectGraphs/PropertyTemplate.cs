using System;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches an object whose public instance property of the given name, read by reflection,
    /// matches the value template. An object without the property does not match.
    /// </summary>
    internal class PropertyTemplate<T> : MemberTemplate
    {
        public PropertyTemplate(string propertyName, NodeTemplate<T> valueTemplate)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");
            if (valueTemplate == null)
                throw new ArgumentNullException("valueTemplate");

            this.PropertyName = propertyName;
            this.ValueTemplate = valueTemplate;
        }

        public string PropertyName { get; private set; }

        public NodeTemplate<T> ValueTemplate { get; private set; }

        public override bool Inspect(object owner)
        {
            var property = owner == null ? null : owner.GetType().GetProperty(this.PropertyName);
            return property != null && this.ValueTemplate.Inspect(property.GetValue(owner, null));
        }
    }
}
