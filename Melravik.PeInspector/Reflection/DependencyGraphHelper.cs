/*
 * Answers dependency questions about types, fields and methods across the assemblies the host
 * lists, mostly by asking the host's dependency index who depends on a member. Most queries wrap
 * the member in a ModuleMemberReference and call GetDependentMembers, which keeps dependents with
 * at least one matching recorded dependency and loads each as a MemberInfo. A few queries use
 * reflection alone: interfaces, custom attributes, referenced assemblies and root types.
 * Non-iterator queries return null when the member is of the wrong kind, while iterator queries
 * yield nothing. Host is set once in the constructor and read by every index-backed query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik.PeInspector.Annotations;
using Melravik.PeInspector.Reflection.Disassembly;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Stateless apart from Host, so each query reads the host's current assembly list and index at
	/// call time.
	/// </summary>
	public class DependencyGraphHelper
	{
		public DependencyGraphHelper([CanBeNull, ValidatedNotNull] IAssemblyListHost host)
		{
			if (host == null) throw new ArgumentNullException(nameof(host));
			Host = host;
		}

		/// <summary>
		/// Only assigned in the constructor, so it is never null afterwards.
		/// </summary>
		public IAssemblyListHost Host { get; private set; }

		/// <summary>
		/// Reverse lookup shared by the "who uses X" queries: gets every dependent of
		/// dependencyMember from the index and keeps a dependent when the filter is null or when
		/// one of its recorded dependencies of type TDependency satisfies the filter.
		/// </summary>
		[ContractAnnotation("sourceAssembly:null => halt")]
		protected IEnumerable<MemberInfo> GetDependentMembers<TDependency>([CanBeNull, ValidatedNotNull] Assembly sourceAssembly, [ValidatedNotNull] ModuleMemberReference dependencyMember, [CanBeNull] Func<TDependency, bool> dependencyFilter, [CanBeNull] ProgressInfo progress) where TDependency : MsilMemberDependency
		{
			if (sourceAssembly == null) throw new ArgumentNullException(nameof(sourceAssembly));
			// An empty reference is rejected like a null argument, because the index has nothing
			// to look up.
			if (ModuleMemberReference.IsEmpty(dependencyMember)) throw new ArgumentNullException(nameof(dependencyMember));
			var assemblies = Host.AssemblyList.Assemblies;
			// The progress maximum is the number of listed assemblies, set before the index query
			// receives progress.
			if (progress != null)
				progress.Maximum = assemblies.Count;
			var dependentMembers = new List<MemberInfo>();

			var index = Host.DependencyIndex;

			var dependents = index.GetDependentsOf(dependencyMember, progress);

			foreach (var dependent in dependents)
			{
				// With a null filter every dependent is kept, even one with no TDependency
				// records. Example: under an Extends filter, a dependent recording Thrown and
				// Extends is kept, and one recording only Thrown is dropped.
				if (dependencyFilter == null || dependent.OfType<TDependency>().Any(dependencyFilter))
				{
					// One entry per dependent group, however many of its records matched.
					var memberInfo = dependent.Key.LoadMember();
					dependentMembers.Add(memberInfo);
				}
			}
			// Built eagerly, so the index is queried when the method is called rather than when
			// the result is enumerated.
			return dependentMembers;
		}

		public IEnumerable<MemberInfo> GetDerivedDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			// Derived types are the dependents that record Extends on this type.
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Extends, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetImplementedDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type != null)
			{
				// Answered from reflection alone, so the index and progress are not used, and
				// interfaces inherited through base types or other interfaces are included.
				return type.GetInterfaces();
			}
			return null;
		}

		public IEnumerable<MemberInfo> GetExtensionDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Extension, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetAttributeDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Attribute, progress);
			return members;
		}

		[NotNull]
		public IEnumerable<MemberInfo> GetAttributedWithDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			// As an iterator, nothing runs until enumeration, and a non-type yields an empty
			// sequence rather than null.
			if (type == null) yield break;
			var attributes = member.GetCustomAttributesData();
			foreach (var attribute in attributes)
			{
				var dependency = attribute.AttributeType;
				// One result per applied attribute, so an attribute applied twice yields its type
				// twice.
				yield return dependency;
			}
		}

		public IEnumerable<MemberInfo> GetThrownDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Thrown, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetCaughtDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Caught, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetImplementingDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Implements, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetInstantiationDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Module.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.Instantiation, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetReferenceDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			// No filter, so a dependent holding any type record for this type is returned.
			var members = GetDependentMembers<MsilTypeDependency>(type.Assembly, new ModuleMemberReference(type), null, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetReturnedByDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.ReturnValue, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetAcceptedByDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var type = member as Type;
			if (type == null) return null;
			var members = GetDependentMembers<MsilTypeDependency>(type.Assembly, new ModuleMemberReference(type), d => d.Usage == MsilTypeUsage.ParameterDeclaration, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetSetterDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var field = member as FieldInfo;
			if (field == null) return null;
			// Every usage other than Load counts as a write.
			var members = GetDependentMembers<MsilFieldDependency>(field.Module.Assembly, new ModuleMemberReference(field), d => d.Usage != MsilVariableReferenceType.Load, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetUsedDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var field = member as FieldInfo;
			if (field == null) return null;
			var members = GetDependentMembers<MsilFieldDependency>(field.Module.Assembly, new ModuleMemberReference(field), d => d.Usage == MsilVariableReferenceType.Load, progress);
			return members;
		}

		public IEnumerable<MemberInfo> GetCallDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var method = member as MethodBase;
			if (method == null) return null;

			var index = Host.DependencyIndex;

			// Forward lookup: what the method depends on, not who depends on it.
			var dependencies = index.GetDependenciesOf(new ModuleMemberReference(method), progress);

			// Where and Select are deferred, so only Invoke records are converted into members,
			// and only when the caller enumerates.
			var methodDependencies = dependencies.OfType<MsilMethodDependency>().Where(m => m.Usage == MsilMethodUsage.Invoke);

			var called = methodDependencies.Select(m => m.GetMemberDependency());

			return called;
		}

		public IEnumerable<MemberInfo> GetCallerDependencies([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var method = member as MethodBase;
			if (method == null) return null;
			var methods = new List<MemberInfo>();
			methods.Add(method);

			// A call through an interface method can reach any implementation, so callers of each
			// implementation are gathered as well. Null progress keeps this inner lookup from
			// driving the caller's progress.
			if (method.DeclaringType != null && method.DeclaringType.IsInterface)
			{
				methods.AddRange(GetImplementations(method, null));
			}
			else
			{
				// For class methods the base definition is added, so calls made through the base
				// virtual slot count. Example: Derived.M overriding Base.M adds Base.M.
				var baseMethod = default(MethodInfo);
				var inheritable = method as MethodInfo;
				if (inheritable != null)
					baseMethod = inheritable.GetBaseDefinition();
				// A method that is its own base definition is not queried twice.
				if (baseMethod != null && (baseMethod != method))
				{
					methods.Add(baseMethod);
				}
			}

			var callingMethods = new List<MemberInfo>();
			// One index query per collected method, with results concatenated, so a method calling
			// both an implementation and its interface method appears twice.
			foreach (var m in methods)
				callingMethods.AddRange(GetDependentMembers<MsilMethodDependency>(member.Module.Assembly, new ModuleMemberReference(m), d => d.Usage == MsilMethodUsage.Invoke, progress));
			return callingMethods;
		}

		public IEnumerable<MemberInfo> GetImplementations([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var interfaceMethod = member as MethodInfo;
			if (interfaceMethod == null || interfaceMethod.DeclaringType == null || !interfaceMethod.DeclaringType.IsInterface) return null;

			// Each implementing dependent is cast to Type, so the index must record Implements
			// only on types. Interfaces are skipped because they are not implementations, and a
			// method that several types inherit is listed once.
			var members = GetImplementingDependencies(member.DeclaringType, progress)
				.Where(t => !((Type)t).IsInterface)
				.Select(t => interfaceMethod.GetImplementationOn((Type)t))
				.Distinct()
				.ToArray();

			return members;
		}

		public IEnumerable<MemberInfo> GetOverrides([NotNull] MemberInfo member, [CanBeNull] ProgressInfo progress)
		{
			var method = member as MethodInfo;
			// Only overridable class methods can have overrides, so interface, non-virtual and
			// sealed methods return null.
			if (method == null || method.DeclaringType == null || method.DeclaringType.IsInterface || !method.IsVirtual || method.IsFinal) return null;

			var members = GetDependentMembers<MsilMethodDependency>(member.Module.Assembly, new ModuleMemberReference(member), d => d.Usage == MsilMethodUsage.Overrides, progress);
			return members;
		}

		[NotNull]
		public IEnumerable<Assembly> GetReferencedDependencies([NotNull] Assembly assembly, [CanBeNull] ProgressInfo progress)
		{
			// An iterator, so a null assembly yields nothing instead of throwing.
			if (assembly == null) yield break;
			var dependencies = assembly.GetReferencedAssemblies();
			foreach (var assemblyDependency in dependencies)
			{
				// Looked up beside the referencing assembly first, then in the runtime folder; one
				// found in neither is skipped.
				Assembly referencedAssembly;
				try
				{
					referencedAssembly = Host.LoadContext.LoadAssembly(assemblyDependency, assembly);
				}
				catch (FileNotFoundException)
				{
					// Only a missing file is skipped, and any other load failure ends the
					// enumeration with that exception.
					continue;
				}
				yield return referencedAssembly;
			}
		}

		public IEnumerable<MemberInfo> GetRootTypes([NotNull] Assembly assembly, [CanBeNull] ProgressInfo progress)
		{
			// Consider a type to be a root type if its base type is declared in another assembly.
			if (assembly == null) yield break;

			foreach (var type in assembly.GetAllTypes())
			{
				// IsPublic is false for nested types, so only top-level public types are
				// considered.
				if (!type.IsPublic) continue;
				var baseType = type.BaseType;
				// A null base covers interfaces and System.Object, so both count as roots.
				if (baseType == null || baseType.Assembly != assembly)
					yield return type;
			}
		}

		public IEnumerable<MemberInfo> GetRootExportedTypes([NotNull] Assembly assembly, [CanBeNull] ProgressInfo progress)
		{
			// Consider a type to be a root type if its base type is declared in another assembly.
			if (assembly == null) yield break;
			// Uses the same public top-level and foreign-base tests as GetRootTypes.
			foreach (var type in assembly.GetAllTypes())
			{
				if (!type.IsPublic) continue;
				var baseType = type.BaseType;
				if (baseType == null || baseType.Assembly != assembly)
					yield return type;
			}
		}
	}
}
