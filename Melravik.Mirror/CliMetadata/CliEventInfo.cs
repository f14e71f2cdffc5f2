/*
 * Exposes one event-table row as a reflection EventInfo. The token, module, declaring type and
 * reflected type come from the shared basic-info object. The flags and name come from the row,
 * with the name looked up in the module's metadata strings. Accessors are found by a module query
 * keyed on the event's token and a semantics kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
	internal class CliEventInfo : EventInfo, ISemanticWrapper
	{
		private readonly Lazy<IList<CustomAttributeData>> _customAttributeData;
		private readonly EventRow _eventRow;

		private readonly Lazy<ILookup<MethodSemanticsAttributes, int>> _methodSemanticLookup;
		private readonly CliMemberBasicInfo basicInfo;

		internal CliEventInfo(EventRow eventRow, CliMemberBasicInfo basicInfo)
		{
			_eventRow = eventRow;
			this.basicInfo = basicInfo;

			_methodSemanticLookup = new Lazy<ILookup<MethodSemanticsAttributes, int>>(LoadMethodSemantics);
			_customAttributeData = new Lazy<IList<CustomAttributeData>>(LoadCustomAttributeData);
		}

		#region "Load/Cache"

		/// <summary>
		/// Runs only on the first GetCustomAttributesData call, through the Lazy built in the
		/// constructor; later calls reuse that list.
		/// </summary>
		private IList<CustomAttributeData> LoadCustomAttributeData()
		{
			return basicInfo.module.GetCustomAttributesFor(MetadataToken);
		}

		#endregion

		public override IList<CustomAttributeData> GetCustomAttributesData()
		{
			return _customAttributeData.Value;
		}

		public override EventAttributes Attributes
		{
			get { return _eventRow.EventFlags; }
		}

		public override int MetadataToken
		{
			get
			{
				return basicInfo.token;
			}
		}

		public override Module Module
		{
			get { return basicInfo.module; }
		}

		private ILookup<MethodSemanticsAttributes, int> LoadMethodSemantics()
		{
			return basicInfo.module.LookupMethodSemanticsByAssociation(MetadataToken);
		}

		/// <summary>
		/// The semantics value selects add, remove, raise or other accessors, and nonPublic is
		/// handed to the module query unchanged, so any visibility filtering happens there.
		/// </summary>
		private IEnumerable<MethodInfo> GetSemanticMethods(MethodSemanticsAttributes semantics, bool nonPublic)
		{
			return basicInfo.module.QuerySemanticMethods(MetadataToken, DeclaringType, ReflectedType, semantics,
				nonPublic);
		}

		/// <summary>
		/// Unlike the private overload, this passes no semantics kind or visibility flag, so the
		/// module decides which of the event's methods come back.
		/// </summary>
		public IEnumerable<MethodInfo> GetSemanticMethods()
		{
			return basicInfo.module.QuerySemanticMethods(MetadataToken, DeclaringType, ReflectedType);
		}

		/// <summary>
		/// FirstOrDefault yields null when the query finds no add accessor; the raise and remove
		/// getters below behave the same way.
		/// </summary>
		public override MethodInfo GetAddMethod(bool nonPublic)
		{
			return GetSemanticMethods(MethodSemanticsAttributes.AddOn, nonPublic).FirstOrDefault();
		}

		public override MethodInfo GetRaiseMethod(bool nonPublic)
		{
			return GetSemanticMethods(MethodSemanticsAttributes.Raise, nonPublic).FirstOrDefault();
		}

		public override MethodInfo GetRemoveMethod(bool nonPublic)
		{
			return GetSemanticMethods(MethodSemanticsAttributes.RemoveOn, nonPublic).FirstOrDefault();
		}

		/// <summary>
		/// Returns an empty array, not null, when no other-semantics methods match.
		/// </summary>
		public override MethodInfo[] GetOtherMethods(bool nonPublic)
		{
			return GetSemanticMethods(MethodSemanticsAttributes.Other, nonPublic).ToArray();
		}

		public override Type DeclaringType
		{
			get { return basicInfo.declaringType; }
		}

		/// <summary>
		/// Attribute instances are never built here, so callers use GetCustomAttributesData or
		/// IsDefined instead.
		/// </summary>
		public override object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			throw new NotSupportedException();
		}

		public override object[] GetCustomAttributes(bool inherit)
		{
			throw new NotSupportedException();
		}

		public override bool IsDefined(Type attributeType, bool inherit)
		{
			return basicInfo.module.IsAttributeDefinedOn(MetadataToken, attributeType, inherit);
		}

		public override string Name
		{
			get { return basicInfo.module.Metadata.GetString(_eventRow.Name); }
		}

		public override Type ReflectedType
		{
			get { return basicInfo.reflectedType; }
		}
	}
}
