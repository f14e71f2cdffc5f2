/*
 * Declares an empty public class whose parameterless constructor sets no state.
 */
namespace Melravik.Controls
{
    public class Graph
    {
        public Graph()
        {
        }
    }
}
