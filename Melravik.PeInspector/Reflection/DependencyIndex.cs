/*
 * Builds a dependency index of assemblies in the background and computes, through reflection, what
 * each type, constructor and method depends on. AddAssembly queues one build per assembly on the
 * environment task scheduler. A shared counter and a manual-reset event let callers block in
 * WaitForIndex until the pending builds finish. Subclasses fill their index in
 * AddDependenciesToIndex and answer the two queries, while the protected Calculate methods supply
 * the raw dependency lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Melravik.Environment.Services;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection.Disassembly;
namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Enumerates the calls from one member to another.
	/// </summary>
	public abstract class DependencyIndex
	{
		protected DependencyIndex(IAssemblyListHost host)
		{
			if (host == null)
				throw new System.ArgumentNullException("host");
			
			Host = host;
			// Starts signaled, so waiting before any assembly is added returns at once.
			_dependencyIndexCompleteEvent = new ManualResetEvent(true);
		}
		
		private ManualResetEvent _dependencyIndexCompleteEvent;
		/// <summary>
		/// Builds queued but not yet finished; changed only through Interlocked because builds end
		/// on other threads.
		/// </summary>
		private int _buildingCount;
		
		
		public IAssemblyListHost Host { get; private set; }
		
		
		public abstract IEnumerable<MsilDependency> GetDependenciesOf(ModuleMemberReference dependentMember, ProgressInfo progress);
		
		public abstract IEnumerable<IGrouping<ModuleMemberReference, MsilMemberDependency>> GetDependentsOf(ModuleMemberReference dependencyMember, ProgressInfo progress);
		
		public void AddAssembly(Assembly assembly)
		{
			if (assembly == null)
				throw new System.ArgumentNullException("assembly");
			
			// Marks the index incomplete before the build is queued; the event is set again only
			// when the counter returns to zero.
			_dependencyIndexCompleteEvent.Reset();
			Interlocked.Increment(ref _buildingCount);
			
			EnvironmentServices.TaskScheduler.StartNewTask(delegate
			{
				OnAddAssemblyAsync(assembly);
			}, UiString.FromString(string.Format(Messages.BuildingDependencyIndexFormat, assembly.GetName().Name)));
		}
		
		public void WaitForIndex()
		{
			// A timeout of -1 milliseconds means an infinite wait, so this overload blocks until
			// the event is set.
			WaitForIndex(System.TimeSpan.FromMilliseconds(-1.0));
		}
		
		public bool WaitForIndex(System.TimeSpan timeout)
		{
			// Returns false if the timeout passes while a build is still pending.
			return _dependencyIndexCompleteEvent.WaitOne(timeout);
		}
		
		private void OnAddAssemblyAsync(Assembly assembly)
		{
			var oldPriority = Thread.CurrentThread.Priority;
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			
			// Exceptions from the build are swallowed, so a failed assembly still counts as
			// finished and cannot leave waiters blocked.
			try
			{
				AddDependenciesToIndex(assembly);
			}
			catch
			{
			}
			
			// Only the build that brings the count to zero signals; with two builds pending, the
			// first to finish leaves 1 and the event stays reset.
			if (Interlocked.Decrement(ref _buildingCount) == 0)
				_dependencyIndexCompleteEvent.Set();
			
			Thread.CurrentThread.Priority = oldPriority;
		}
		
		protected abstract void AddDependenciesToIndex(Assembly assembly);
		
		/// <summary>
		/// Lazily yields one grouping per type, then one per constructor and one per declared
		/// method of that type. The mirror assembly is unloaded only after the caller has
		/// enumerated every grouping.
		/// </summary>
		protected IEnumerable<IGrouping<ModuleMemberReference, MsilDependency>> CalculateDependencies(Assembly assembly)
		{
			foreach (Type type in Host.GetAssemblyIndex(assembly).GetAllTypes())
			{
				IEnumerable<MsilDependency> dependencies = CalculateTypeDependencies(type);
				yield return new Grouping<ModuleMemberReference, MsilDependency>(new ModuleMemberReference(type), dependencies);
				
				var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (var constructor in constructors)
				{
					IEnumerable<MsilDependency> constructorDependencies = CalculateMethodDependencies(constructor);
					yield return new Grouping<ModuleMemberReference, MsilDependency>(new ModuleMemberReference(constructor), constructorDependencies);
				}
				
				// DeclaredOnly keeps inherited methods out, so each method is attributed only to
				// the type that declares it.
				var methods = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (var method in methods)
				{
					IList<MsilDependency> methodDependencies = CalculateMethodDependencies(method);
					yield return new Grouping<ModuleMemberReference, MsilDependency>(new ModuleMemberReference(method), methodDependencies);
				}
			}
			
			var mirrorAssembly = assembly as IMirrorAssemblyInfo;
			if (mirrorAssembly != null)
				mirrorAssembly.Unload();
		}
		
		/// <summary>
		/// Methods and constructors take the method path and types the type path; any other member
		/// kind, such as a field or property, yields an empty array.
		/// </summary>
		protected IEnumerable<MsilDependency> CalculateMemberDependencies(MemberInfo member)
		{
			if (member == null)
				throw new System.ArgumentNullException("member");
			
			MethodBase method = member as MethodBase;
			if (method != null)
			{
				return CalculateMethodDependencies(method);
			}
			
			Type type = member as Type;
			if (type != null)
			{
				return CalculateTypeDependencies(type);
			}
			
			return new MsilDependency[0];
		}
		
		/// <summary>
		/// Each part has its own try, so a reflection failure in one still keeps the entries
		/// gathered by the others.
		/// </summary>
		protected IEnumerable<MsilDependency> CalculateTypeDependencies(Type type)
		{
			if (type == null)
				throw new System.ArgumentNullException("type");
			
			var dependencies = new List<MsilDependency>();
			
			try
			{
				Type baseType = type.BaseType;
				if (baseType != null)
					dependencies.Add(MsilTypeDependency.FromType(baseType, MsilTypeUsage.Extends, 0));
			}
			catch
			{
			}
			
			try
			{
				var customAttributes = type.GetCustomAttributesData();
				foreach (CustomAttributeData attribute in customAttributes)
				{
					dependencies.Add(MsilMethodDependency.FromMethod(attribute.Constructor, MsilMethodUsage.Invoke, 0));
					dependencies.Add(MsilTypeDependency.FromType(attribute.Constructor.DeclaringType, MsilTypeUsage.Attribute, 0));
				}
			}
			catch
			{
			}
			
			try
			{
				// GetInterfaces also returns interfaces inherited through base types, so those are
				// listed as Implements too.
				Type[] interfaces = type.GetInterfaces();
				foreach (Type interfaceType in interfaces)
				{
					dependencies.Add(MsilTypeDependency.FromType(interfaceType, MsilTypeUsage.Implements, 0));
				}
			}
			catch
			{
			}
			
			return dependencies;
		}
		
		/// <summary>
		/// One try covers every step, so any failure discards the entries already collected and
		/// returns an empty array.
		/// </summary>
		protected IList<MsilDependency> CalculateMethodDependencies(MethodBase method)
		{
			if (method == null)
				throw new System.ArgumentNullException("method");
			
			var dependencies = new List<MsilDependency>();
			
			try
			{
				var customAttributes = method.GetCustomAttributesData();
				foreach (CustomAttributeData attribute in customAttributes)
				{
					dependencies.Add(MsilMethodDependency.FromMethod(attribute.Constructor, MsilMethodUsage.Invoke, 0));
					dependencies.Add(MsilTypeDependency.FromType(attribute.Constructor.DeclaringType, MsilTypeUsage.Attribute, 0));
				}
				
				// For an extension method, the first parameter's type is recorded with Extension
				// usage; a method without parameters adds nothing.
				if (method.IsDefined(SystemTypes.ExtensionAttribute, true))
				{
					var firstParam = method.GetParameters().FirstOrDefault();
					if (firstParam != null)
					{
						Type paramType = firstParam.ParameterType;
						dependencies.Add(MsilTypeDependency.FromType(paramType, MsilTypeUsage.Extension, 0));
					}
				}
				
				dependencies.AddRange(MsilDecompiler.GetDependenciesOf(method).Where(IsCanonicalDependency));
			}
			catch
			{
				return new MsilDependency[0];
			}
			
			return dependencies;
		}
		
		/// <summary>
		/// Non-member dependencies are always kept; member dependencies are kept only when
		/// CodedIndex reports their token as neither a reference nor a generic-parameter token.
		/// </summary>
		private static bool IsCanonicalDependency(MsilDependency dependency)
		{
			var memberDependency = dependency as MsilMemberDependency;
			bool result = (memberDependency == null || (!CodedIndex.IsReferenceToken(memberDependency.MetadataToken) && !CodedIndex.IsGenericParamToken(memberDependency.MetadataToken)));
			return result;
		}
	}
}
