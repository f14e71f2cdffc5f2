using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Represents a simple assembly load context used for loading assembly files in the reflection-only context.
	/// </summary>
	internal class ReflectionOnlyLoadContext : IAssemblyLoadContext
	{
		private List<string> _searchPaths;

		public ReflectionOnlyLoadContext()
		{
			_searchPaths = new List<string>();
		}

		#region IAssemblyLoadContext Members

		/// <summary>
		/// Attempts to load an assembly for the reflection-only context.
		/// </summary>
		public Assembly LoadAssembly(AssemblyName assemblyName)
		{
            // Resolution goes by full name only; this load context's search paths are not used.
            return Assembly.ReflectionOnlyLoad(assemblyName.FullName);
		}

		/// <summary>
		/// Attempts to load an assembly for the reflection-only context.
		/// </summary>
		public Assembly LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly)
		{
			// The referencing assembly plays no part in resolution.
			return Assembly.ReflectionOnlyLoad(assemblyName.FullName);
		}

		/// <summary>
		/// Attempts to load an assembly for the reflection-only context.
		/// </summary>
		public Assembly LoadAssembly(AssemblyName assemblyName, string searchDirectory)
		{
			// The search directory is asserted non-null but not used for loading.
			Debug.Assert(assemblyName != null);
			Debug.Assert(searchDirectory != null);
			System.Reflection.Assembly loadedAssembly = Assembly.ReflectionOnlyLoad(assemblyName.FullName);
			return loadedAssembly;
		}

		/// <summary>
		/// Attempts to load an assembly for the reflection-only context.
		/// </summary>
		public Assembly LoadAssemblyFile(string assemblyPath)
		{
			// Loads from a file path into the reflection-only context, where the code can be
			// inspected but not run.
			return Assembly.ReflectionOnlyLoadFrom(assemblyPath);
		}

		/// <summary>
		/// Gets all of the presently loaded assemblies for the current context.
		/// </summary>
		public Assembly[] GetLoadedAssemblies()
		{
			// Returns assemblies loaded for execution in this domain, not those loaded for
			// reflection only.
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		#endregion
	}
}
