namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches a node that one of the templates matches, trying them in order and stopping at the
    /// first match.
    /// </summary>
    internal class ChoiceNodeTemplate<T> : NodeTemplate<T>
    {
        public ChoiceNodeTemplate(params NodeTemplate<T>[] choices)
        {
            this.Choices = choices ?? new NodeTemplate<T>[0];
        }

        public NodeTemplate<T>[] Choices { get; private set; }

        public override bool Inspect(object node)
        {
            foreach (var choice in this.Choices)
            {
                if (choice.Inspect(node))
                    return true;
            }

            return false;
        }
    }
}
