/*
 * Lets a class name one or more assemblies to import, given by name or by a type's assembly full
 * name, and loads each assembly by that name when first read.
 */
using System;
using System.Diagnostics;
using System.Reflection;
namespace Melravik.Lexical
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AssemblyImportAttribute : Attribute
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _assemblyName;

		private Assembly _assembly;

		public string AssemblyName
		{
			get
			{
				return _assemblyName;
			}
			private set
			{
				_assemblyName = value;
			}
		}

		public Assembly Assembly
		{
			get
			{
				// The load runs only while the cache is empty, so later reads return the same
				// Assembly object.
				if (_assembly == null)
				{
					_assembly = Assembly.Load(AssemblyName);
				}
				return _assembly;
			}
		}

		public AssemblyImportAttribute(string assemblyName)
		{
		AssemblyName = assemblyName;
		}

		public AssemblyImportAttribute(System.Type remoteType) : this(remoteType.Assembly.FullName)
		{
		}
	}
}
