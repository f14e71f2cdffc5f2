using System;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches the element at the index with a node template of the element's type.
    /// </summary>
    internal class ElementTemplate<T> : ElementTemplate
    {
        public ElementTemplate(int index, NodeTemplate<T> template)
            : base(index)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            this.Template = template;
        }

        public NodeTemplate<T> Template { get; private set; }

        public override bool InspectElement(object element)
        {
            return this.Template.Inspect(element);
        }
    }
}
