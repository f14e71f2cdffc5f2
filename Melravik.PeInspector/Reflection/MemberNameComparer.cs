/*
 * Orders reflection members by their names, using case-sensitive ordinal comparison.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Provides a singleton comparer between member names.
	/// </summary>
	internal class MemberNameComparer : IComparer<MemberInfo>
	{
		public static readonly MemberNameComparer Instance = new MemberNameComparer();

		public int Compare(MemberInfo x, MemberInfo y)
		{
			string nameX = x?.Name;
			string nameY = y?.Name;
			// A null member gives a null name, which sorts before any non-null name; two nulls
			// compare equal.
			return System.StringComparer.Ordinal.Compare(nameX, nameY);
		}
	}
}
