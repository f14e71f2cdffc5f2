/*
 * Declares an empty generic class with two type parameters and no members.
 */
namespace Melravik.Mirror.PeFormat.Symbols
{
	class IEnumerator<T1, T2>
	{
	}
}
