/*
 * Turns a reflection InterfaceMapping into an array of pairs, each joining one interface method to
 * the method of the target type that implements it.
 */
using System.Reflection;
namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Maps an interface method to an implementation in a given class.
	/// </summary>
	internal class InterfaceMethodMapping
	{
		public InterfaceMethodMapping(MethodInfo interfaceMethod, MethodInfo implementation)
		{
			InterfaceMethod = interfaceMethod;
			Implementation = implementation;
		}
		
		
		public MethodInfo InterfaceMethod { get; private set; }
		public MethodInfo Implementation { get; private set; }
		
		
		public static InterfaceMethodMapping[] FromInterfaceMapping(InterfaceMapping mapping)
		{
			// InterfaceMethods and TargetMethods are parallel arrays, so index i pairs them; three
			// interface methods give three mappings.
			var map = new InterfaceMethodMapping[mapping.InterfaceMethods.Length];
			for (int i = 0; i < mapping.InterfaceMethods.Length; i++)
			{
				map[i] = new InterfaceMethodMapping(mapping.InterfaceMethods[i], mapping.TargetMethods[i]);
			}
			
			return map;
		}
	}
}
