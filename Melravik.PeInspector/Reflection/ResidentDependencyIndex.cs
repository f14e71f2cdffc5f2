/*
 * Keeps an in-memory map for each indexed assembly, from each member to the MSIL dependencies
 * found in its code, filled through the AddDependenciesToIndex override. GetDependenciesOf reads
 * that map once indexing is finished and otherwise computes the member's dependencies directly.
 * GetDependentsOf waits for indexing and reverses the map by scanning every entry for dependencies
 * that match a given member. Every access to the shared table happens under a lock on the table,
 * so additions and queries never touch it at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Represents an index of dependencies cached in memory.
	/// </summary>
	internal class ResidentDependencyIndex : DependencyIndex
	{
		/// <summary>
		/// Metadata tokens of core system types, filled once by the static constructor.
		/// </summary>
		private static int[] excludedSystemMemberTokens;
		/// <summary>
		/// Maps each indexed assembly to that assembly's dependency groups, keyed by the dependent
		/// member reference; always accessed under a lock on this dictionary.
		/// </summary>
		private Dictionary<System.Reflection.Assembly, Dictionary<ModuleMemberReference, IGrouping<ModuleMemberReference, MsilDependency>>> _assemblyDependencyIndexTable;

		static ResidentDependencyIndex()
		{
			// Add system types to exclude.
			Type[] systemTypes = 
			{
				SystemTypes.Object,
				SystemTypes.Array,
				SystemTypes.Delegate,
				SystemTypes.Enum,
				SystemTypes.ValueType,
				SystemTypes.Void,
				SystemTypes.IntPtr,
				SystemTypes.UIntPtr,
				SystemTypes.Boolean,
				SystemTypes.Char,
				SystemTypes.Single,
				SystemTypes.Double,
				SystemTypes.Byte,
				SystemTypes.SByte,
				SystemTypes.Int16,
				SystemTypes.UInt16,
				SystemTypes.Int32,
				SystemTypes.UInt32,
				SystemTypes.Int64,
				SystemTypes.UInt64,
				SystemTypes.String,
				SystemTypes.Decimal
			};
			// ConvertAll gives one token per listed type, in the same order as the array above.
			excludedSystemMemberTokens = Array.ConvertAll(systemTypes, t => t.MetadataToken);
		}

		internal ResidentDependencyIndex(IAssemblyListHost host) : base(host)
		{
			_assemblyDependencyIndexTable = new Dictionary<System.Reflection.Assembly, Dictionary<ModuleMemberReference, IGrouping<ModuleMemberReference, MsilDependency>>>();
		}

		protected override void AddDependenciesToIndex(System.Reflection.Assembly assembly)
		{
			// The dependency calculation runs outside the lock; ToDictionary throws if two groups
			// share a key.
			var dependencyIndex = CalculateDependencies(assembly).ToDictionary(g => g.Key);
			lock (_assemblyDependencyIndexTable)
			{
				// Dictionary.Add throws if the same assembly is indexed a second time.
				_assemblyDependencyIndexTable.Add(assembly, dependencyIndex);
			}
		}

		public override IEnumerable<MsilDependency> GetDependenciesOf(ModuleMemberReference dependentMemberRef, ProgressInfo progress)
		{
			// An empty reference is rejected before the member is loaded.
			if (ModuleMemberReference.IsEmpty(dependentMemberRef)) throw new ArgumentNullException("dependentMember");
			IEnumerable<MsilDependency> dependencies = null;
			MemberInfo dependentMember = dependentMemberRef.LoadMember();
			// The zero timeout means this call does not wait for indexing; if the index is not
			// ready, the member's dependencies are computed directly.
			if (WaitForIndex(TimeSpan.Zero))
			{
				// The index is already built, so reuse cached information.
				Dictionary<ModuleMemberReference, IGrouping<ModuleMemberReference, MsilDependency>> assemblyDependencyIndex;
				lock (_assemblyDependencyIndexTable)
				{
					// The lookup uses the assembly that owns the member. If that assembly is
					// indexed but has no entry for the member, dependencies stays null.
					if (_assemblyDependencyIndexTable.TryGetValue(dependentMember.Module.Assembly, out assemblyDependencyIndex))
					{
						IGrouping<ModuleMemberReference, MsilDependency> memberDependencyIndex;
						if (assemblyDependencyIndex.TryGetValue(dependentMemberRef, out memberDependencyIndex))
						{
							dependencies = memberDependencyIndex;
						}
					}
				}
				// A member of an assembly that is not indexed (e.g. a framework method reached
				// from a graph) has its dependencies calculated directly.
				if (assemblyDependencyIndex == null)
					dependencies = CalculateMemberDependencies(dependentMember);
			}
			else
			{
				// The index isn't finished yet; calculate this member's dependencies directly.
				dependencies = CalculateMemberDependencies(dependentMember);
			}
			// Never returns null; a missing result becomes an empty array.
			return dependencies ?? new MsilDependency[0];
		}

		private System.Reflection.Assembly[] DetermineAssembliesToSearch(ModuleMemberReference dependentMember)
		{
			return null;
		}

		/// <summary>
		/// Unlike GetDependenciesOf, this blocks until indexing completes and then scans every
		/// member of every indexed assembly.
		/// </summary>
		public override IEnumerable<IGrouping<ModuleMemberReference, MsilMemberDependency>> GetDependentsOf(ModuleMemberReference dependencyMember, ProgressInfo progress)
		{
			if (ModuleMemberReference.IsEmpty(dependencyMember)) throw new ArgumentNullException("dependencyMember");
			System.Reflection.Assembly[] searchPaths = DetermineAssembliesToSearch(dependencyMember);

			// Wait for the index to be finished.
			WaitForIndex();

			// Now process the index and cache it for future reference.
			var dependents = new List<IGrouping<ModuleMemberReference, MsilMemberDependency>>();
			lock (_assemblyDependencyIndexTable)
			{
				if (progress != null)
				{
					// Progress counts assemblies, not members: Maximum is the number of indexed
					// assemblies.
					progress.Maximum = _assemblyDependencyIndexTable.Count;
					progress.Progress = 0;
				}
				foreach (var assemblyDependencyIndex in _assemblyDependencyIndexTable.Values)
				{
					// Progress advances once per assembly, before that assembly's members are
					// scanned.
					if (progress != null) progress.Progress++;
					foreach (var memberDependencyIndex in assemblyDependencyIndex)
					{
						// OfType keeps only MsilMemberDependency entries, so other kinds of
						// dependency never match.
						MsilMemberDependency[] matchingDependents = memberDependencyIndex.Value.OfType<MsilMemberDependency>().Where(d => d.Matches(dependencyMember)).ToArray();
						// Members with no match are skipped, so every returned group holds at
						// least one dependency.
						if (matchingDependents.Length > 0) dependents.Add(new Grouping<ModuleMemberReference, MsilMemberDependency>(memberDependencyIndex.Key, matchingDependents));
					}
				}
			}
			return dependents;
		}
	}
}
