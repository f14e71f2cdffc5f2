/*
 * Tests whether an object is a sequence of T that fits a set of element and member templates, and
 * remembers it when it does. Inspect reads the sequence once, checks each element template against
 * the element at its index, then each member template against the sequence object itself, and
 * stores the sequence in CapturedValue only after every check passes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches a sequence of <typeparamref name="T"/> that has an element matching each element
    /// template at its index and whose members match the member templates, and captures it.
    /// </summary>
    internal class EnumerableTemplate<T> : NodeTemplate<IEnumerable<T>>
    {
        public EnumerableTemplate(ElementTemplate[] elementTemplates)
            : this(elementTemplates, null)
        {
        }

        public EnumerableTemplate(ElementTemplate[] elementTemplates, MemberTemplate[] memberTemplates)
        {
            // Null template arrays become empty, so any sequence of T then matches.
            this.ElementTemplates = elementTemplates ?? new ElementTemplate[0];
            this.MemberTemplates = memberTemplates ?? new MemberTemplate[0];
        }

        public ElementTemplate[] ElementTemplates { get; private set; }

        public MemberTemplate[] MemberTemplates { get; private set; }

        public IEnumerable<T> CapturedValue { get; private set; }

        public override bool Inspect(object node)
        {
            var sequence = node as IEnumerable<T>;
            if (sequence == null)
                return false;

            // Copying to a list gives indexed access and enumerates a lazy sequence only once.
            var elements = sequence.ToList();
            foreach (var elementTemplate in this.ElementTemplates)
            {
                // An index past the end fails the match: a template at index 2 against a
                // two-element sequence returns false.
                if (elementTemplate.Index >= elements.Count || !elementTemplate.InspectElement(elements[elementTemplate.Index]))
                    return false;
            }

            foreach (var memberTemplate in this.MemberTemplates)
            {
                if (!memberTemplate.Inspect(node))
                    return false;
            }

            // A failed match leaves the sequence from the last successful match in place.
            this.CapturedValue = sequence;
            return true;
        }
    }
}
