/*
 * Represents a type read from CLI metadata as a System.Type, without loading it into the runtime.
 * Derived classes supply the declared methods, properties, events and fields through the
 * overridable Load* hooks. Each of these lists is cached in a Lazy, and a second Lazy adds the
 * members of base types by walking the BaseType chain through CliModule queries. The public Get*
 * overrides filter these cached arrays by BindingFlags, and the single-member lookups hand the
 * filtered candidates to a binder, which defaults to CliBinder.Instance. Identity rests on the
 * module and metadata token, and invoking members or building attribute objects throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Abstract base for the metadata-backed types; it answers reflection queries from the module's
    /// metadata tables rather than from a loaded runtime type.
    /// </summary>
    internal abstract class CliTypeBase : Type
    {
        /// <summary>
        /// Holds the module, metadata token, declaring type and reflected type; Module,
        /// MetadataToken, DeclaringType and ReflectedType read straight from it.
        /// </summary>
        protected CliMemberBasicInfo basicInfo;
        /// <summary>
        /// Each member kind has a declared-only list and a hierarchy-wide list. Each Lazy runs its
        /// loader at most once, on the first read of Value, so later queries reuse the same array.
        /// </summary>
        private Lazy<MethodBase[]> _declaredMethods;
        private Lazy<MethodBase[]> _methods;
        private Lazy<PropertyInfo[]> _declaredProperties;
        private Lazy<PropertyInfo[]> _properties;
        private Lazy<EventInfo[]> _declaredEvents;
        private Lazy<EventInfo[]> _events;
        private Lazy<FieldInfo[]> _declaredFields;
        private Lazy<FieldInfo[]> _fields;

        public abstract Type Reflect();

        protected CliTypeBase(CliMemberBasicInfo basicInfo)
        {
            // Module, Assembly, CliModule, hashing and every member query go through the module,
            // so a missing module is rejected here rather than surfacing later as a
            // NullReferenceException.
            if (basicInfo.module == null) throw new ArgumentNullException("basicInfo.module");
            this.basicInfo = basicInfo;

            // Only the delegates are created here, so the virtual Load* overrides run on first
            // use, after the derived constructor has finished. The order of these assignments does
            // not matter, because each hierarchy loader reads its declared list's Value itself.
            this._declaredMethods = new Lazy<MethodBase[]>(LoadDeclaredMethods);
            this._methods = new Lazy<MethodBase[]>(LoadMethods);
            this._declaredEvents = new Lazy<EventInfo[]>(LoadDeclaredEvents);
            this._events = new Lazy<EventInfo[]>(LoadEvents);
            this._fields = new Lazy<FieldInfo[]>(LoadFields);
            this._declaredFields = new Lazy<FieldInfo[]>(LoadDeclaredFields);
            this._properties = new Lazy<PropertyInfo[]>(LoadProperties);
            this._declaredProperties = new Lazy<PropertyInfo[]>(LoadDeclaredProperties);
        }

        public override int GetHashCode()
        {
            // Combines the module's hash with the metadata token, so two wrapper instances for the
            // same token in the same module hash alike.
            return Module.GetHashCode() ^ MetadataToken.GetHashCode();
        }

        public override bool Equals(object o)
        {
            // Accepts any Type, not only metadata-backed ones. It compares the module file path,
            // the token and the full name, so a runtime Type with the same three values is equal
            // from this side.
            var other = o as Type;
            if (other == null) return false;
            return Module.FullyQualifiedName == other.Module.FullyQualifiedName &&
                   MetadataToken == other.MetadataToken &&
                   FullName == other.FullName;
        }

        public override int MetadataToken { get { return basicInfo.token; } }
        public override Type DeclaringType { get { return basicInfo.declaringType; } }
        public override Type ReflectedType { get { return basicInfo.reflectedType; } }
        public override Assembly Assembly { get { return Module.Assembly; } }
        public override Module Module { get { return basicInfo.module; } }
        protected CliModule CliModule { get { return basicInfo.module; } }
        
        /// <summary>
        /// For example, a FullName of "Ns.Outer+Inner" becomes "Ns.Outer+Inner, " followed by the
        /// assembly's full name. A null FullName gives null.
        /// </summary>
        public override string AssemblyQualifiedName { get { return FullName == null ? null : (FullName + ", " + Assembly.FullName); } }
        public override string FullName
        {
            get
            {
                // Nested names join the declaring type's own FullName with '+', recursively. For
                // example, namespace "A.B", outer type "C" and inner type "D" give "A.B.C+D". A
                // top-level type with a null or empty namespace gives just Name.
                if (IsNested)
                {
                    return DeclaringType.FullName + "+" + Name;
                }
                else
                {
                    if (string.IsNullOrEmpty(Namespace)) return Name;
                    return Namespace + "." + Name;
                }
            }
        }

        /// <summary>
        /// GUID is always the empty Guid. The *Impl overrides below all report false, because
        /// array, pointer and by-ref forms are separate wrapper types returned by the Make*
        /// methods.
        /// </summary>
        public override Guid GUID { get { return new Guid(); } }
        protected override bool HasElementTypeImpl() { return false; }
        protected override bool IsArrayImpl() { return false; }
        protected override bool IsByRefImpl() { return false; }
        protected override bool IsCOMObjectImpl() { return false; }
        protected override bool IsPointerImpl() { return false; }
        protected override bool IsPrimitiveImpl() { return false; }
        public override Type UnderlyingSystemType { get { return this; } }
        public override Type GetElementType() { return null; }
        /// <summary>
        /// Names are compared rather than Type objects, because ancestors may come from different
        /// sources. The type itself never counts, and only the first BaseType read is guarded.
        /// </summary>
        public override bool IsSubclassOf(Type c)
        {
            var subclass = false;
            Type type;
            try { type = BaseType; } catch { type = null; } 
            // Trace for C : B : A with c = A: type starts at B, so B matches A is false and type
            // moves to A; then A matches A is true, so the loop exits and the method returns true.
            for (; !subclass && type != null; subclass = type.FullName == c.FullName, type = type.BaseType);
            return subclass;
        }
        /// <summary>
        /// Defers to the base Type implementation.
        /// </summary>
        protected override TypeCode GetTypeCodeImpl() { return base.GetTypeCodeImpl(); }
        public override bool ContainsGenericParameters { get { return false; } }
        /// <summary>
        /// These wrappers get this type's module and the TypeDef token-kind value, not this type's
        /// own token. MakeArrayType() builds a rank-1 array.
        /// </summary>
        public override Type MakeByRefType() { return new CliByRefType(new CliMemberBasicInfo(CliModule, (uint)MetadataTokenType.TypeDef), this); }
        public override Type MakePointerType() { return new CliPointerType(new CliMemberBasicInfo(CliModule, (uint)MetadataTokenType.TypeDef), this); }
        public override Type MakeArrayType() { return new CliArrayType(new CliMemberBasicInfo(basicInfo.module, (uint)MetadataTokenType.TypeDef), this, 1); }
        public override Type MakeArrayType(int rank) { return new CliArrayType(new CliMemberBasicInfo(basicInfo.module, (uint)MetadataTokenType.TypeDef), this, rank); }

        /// <summary>
        /// Returns the declared members first, then each base type's members, from the nearest base
        /// upward. The walk stops at the first base that is not a CliImplementedType, including
        /// null. Each query uses that base's own module and passes this type as the reflected type.
        /// Duplicates and overridden members are not removed.
        /// </summary>
        protected TMember[] LoadBaseMembers<TMember>(TMember[] declaredMembers, Func<CliModule, CliImplementedType, Type, TMember[]> membersDelegate)
        {
            var members = new List<TMember>();
            members.AddRange(declaredMembers);
            var impType = BaseType as CliImplementedType;
            while (impType != null)
            {
                var baseMembers = membersDelegate(impType.CliModule, impType, this);
                members.AddRange(baseMembers);
                impType = impType.BaseType as CliImplementedType;
            }

            return members.ToArray();
        }

        public override MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            var fields = GetFields(bindingAttr);
            var methods = GetMethods(bindingAttr);
            var props = GetProperties(bindingAttr);
            var events = GetEvents(bindingAttr);
            var nested = GetNestedTypes(bindingAttr);
            var constructors = GetConstructors(bindingAttr);

            // The capacity leaves out constructors, so the list may grow once. The result order is
            // methods, constructors, properties, events, fields, then nested types.
            var members = new List<MemberInfo>(fields.Length + methods.Length + props.Length + events.Length + nested.Length);
            members.AddRange(methods);
            members.AddRange(constructors);
            members.AddRange(props);
            members.AddRange(events);
            members.AddRange(fields);
            members.AddRange(nested);
            return members.ToArray();
        }

        public override MemberInfo[] GetMember(string name, MemberTypes type, BindingFlags bindingAttr)
        {
            // Names are matched with exact ordinal ==, so IgnoreCase has no effect here. Nested
            // types are not searched, even when the NestedType flag is set.
            var members = new List<MemberInfo>();
            // Methods
            if (type.HasFlag(MemberTypes.Method)) members.AddRange(GetMethods(bindingAttr).Where(m => m.Name == name));

            // Constructors
            if (type.HasFlag(MemberTypes.Constructor)) members.AddRange(GetConstructors(bindingAttr).Where(m => m.Name == name));

            // Fields
            if (type.HasFlag(MemberTypes.Field)) members.AddRange(GetFields(bindingAttr).Where(m => m.Name == name));

            // Properties
            if (type.HasFlag(MemberTypes.Property)) members.AddRange(GetProperties(bindingAttr).Where(m => m.Name == name));

            // Events
            if (type.HasFlag(MemberTypes.Event)) members.AddRange(GetEvents(bindingAttr).Where(m => m.Name == name));

            return members.ToArray();
        }

        #region Methods
        protected virtual MethodBase[] LoadDeclaredMethods() { return new MethodBase[0]; }
        /// <summary>
        /// Keeps every inherited MethodInfo but only the constructors declared on this type, since
        /// base-type constructors are not members of a derived type.
        /// </summary>
        private MethodBase[] LoadMethods() { return LoadBaseMembers(_declaredMethods.Value, (module, declaringType, reflectedType) => module.QueryMethodsForTypeDef(declaringType, reflectedType))
                                                        .Where(m => m is MethodInfo || m.DeclaringType == this)
                                                        .ToArray(); }
        /// <summary>
        /// The name must match exactly. The method returns null when there are no candidates, and
        /// otherwise lets the binder pick an overload by the given argument types.
        /// </summary>
        protected override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
        {
            var methods = GetMethods(bindingAttr).Where(m => m.Name == name).ToArray();
            if (methods.Length == 0) return null;
            if (binder == null) binder = CliBinder.Instance;
            var selected = (MethodInfo)binder.SelectMethod(bindingAttr, methods, types, modifiers);
            return selected;
        }
        /// <summary>
        /// Returns the declared list as cached, constructors included, without any BindingFlags
        /// filtering.
        /// </summary>
        public MethodBase[] GetDeclaredMethods() { return _declaredMethods.Value; }

        public override MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            bool includeInstance = bindingAttr.HasFlag(BindingFlags.Instance);
            bool flattenHierarchy = bindingAttr.HasFlag(BindingFlags.FlattenHierarchy);
            bool includeStatic = bindingAttr.HasFlag(BindingFlags.Static);
            bool includePublic = bindingAttr.HasFlag(BindingFlags.Public);
            bool includeNonPublic = bindingAttr.HasFlag(BindingFlags.NonPublic);
            bool declaredOnly = bindingAttr.HasFlag(BindingFlags.DeclaredOnly);

            // OfType<MethodInfo> drops constructors, because both cached lists can hold
            // ConstructorInfo entries.
            var methods = (declaredOnly ? _declaredMethods.Value : _methods.Value).OfType<MethodInfo>();
            
            // Filter instance vs. static methods.
            if (!(includeStatic & includeInstance) || !(declaredOnly | flattenHierarchy))
            {
                // This filter is skipped only when both Static and Instance are set and either
                // DeclaredOnly or FlattenHierarchy is set, because nothing would be removed then.
                // Inherited statics pass only with FlattenHierarchy. For example, Instance|Public
                // drops every static; Static|Public keeps statics declared here but not a base's.
                methods = methods.Where(method =>
                    method.IsStatic ? 
                    (includeStatic && (declaredOnly | flattenHierarchy || method.DeclaringType == this)) : 
                    includeInstance);
            }

            // Filter public vs. non-public methods.
            if (!(includePublic & includeNonPublic)) methods = methods.Where(method => method.IsPublic ? includePublic : includeNonPublic);

            // With neither Public nor NonPublic set, the visibility filter rejects every method.
            // Likewise, with neither Instance nor Static set, the result is empty.
            return methods.ToArray();
        }
        #endregion

        #region Constructors
        protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
        {
            // The candidates come from GetConstructors with the same flags. A null result means no
            // constructor passed those flags, before any binding takes place.
            var ctors = GetConstructors(bindingAttr);
            if (ctors.Length == 0) return null;
            if (binder == null) binder = CliBinder.Instance;
            var selected = (ConstructorInfo)binder.SelectMethod(bindingAttr, ctors, types, modifiers);
            return selected;
        }

        public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr)
        {
            // Constructors come only from the declared list, so base-type constructors never
            // appear. A static constructor needs the Static flag, and Public or NonPublic must be
            // set for anything to match.
            var ctors = _declaredMethods.Value.OfType<ConstructorInfo>().
                Where(ctor => bindingAttr.HasFlag(BindingFlags.Instance) && !ctor.IsStatic || (bindingAttr.HasFlag(BindingFlags.Static) && ctor.IsStatic &&
                    (bindingAttr.HasFlag(BindingFlags.FlattenHierarchy) || ctor.DeclaringType == this))).
                Where(ctor => (bindingAttr.HasFlag(BindingFlags.Public) && ctor.IsPublic) || (bindingAttr.HasFlag(BindingFlags.NonPublic) && !ctor.IsPublic));

            return ctors.ToArray();
        }
        #endregion

        #region Properties
        protected virtual PropertyInfo[] LoadDeclaredProperties() { return new PropertyInfo[0]; }
        private PropertyInfo[] LoadProperties() { return LoadBaseMembers(_declaredProperties.Value, (module, declaringType, reflectedType) => module.QueryPropertiesForTypeDef(declaringType, reflectedType)); }
        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            // Whether a property is static or public is taken from the first accessor that
            // GetAccessors(true) returns, non-public ones included.
            var members = (bindingAttr.HasFlag(BindingFlags.DeclaredOnly) ? _declaredProperties.Value : _properties.Value)
                .OfType<PropertyInfo>();
            var instance = members.
                Where(p => bindingAttr.HasFlag(BindingFlags.Instance) && !p.GetAccessors(true)[0].IsStatic || (bindingAttr.HasFlag(BindingFlags.Static) && p.GetAccessors(true)[0].IsStatic &&
                    (bindingAttr.HasFlag(BindingFlags.FlattenHierarchy) || p.DeclaringType == this)));
            var visibility = instance.
                Where(p => (bindingAttr.HasFlag(BindingFlags.Public) && p.GetAccessors(true)[0].IsPublic) || (bindingAttr.HasFlag(BindingFlags.NonPublic) && !p.GetAccessors(true)[0].IsPublic));

            return visibility.ToArray();
        }

        protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            // The name is matched exactly. The binder then chooses among same-named properties
            // using the return type and the index parameter types.
            var properties = GetProperties(bindingAttr).Where(p => p.Name == name).ToArray();
            if (properties.Length == 0) return null;
            if (binder == null) binder = CliBinder.Instance;
            var selected = binder.SelectProperty(bindingAttr, properties, returnType, types, modifiers);
            return selected;
        }
        #endregion

        #region Events
        protected virtual EventInfo[] LoadDeclaredEvents() { return new EventInfo[0]; }
        private EventInfo[] LoadEvents() { return LoadBaseMembers(_declaredEvents.Value, (module, declaringType, reflectedType) => module.QueryEventsForTypeDef(declaringType, reflectedType)); }
        /// <summary>
        /// Unlike GetMember, this honours IgnoreCase through an ordinal comparison, and it returns
        /// the first match in the filtered order, declared events before inherited ones.
        /// </summary>
        public override EventInfo GetEvent(string name, BindingFlags bindingAttr)
        {
            var members = GetEvents(bindingAttr);
            var comparison = bindingAttr.HasFlag(BindingFlags.IgnoreCase)
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            var member = members.FirstOrDefault(e => string.Equals(e.Name, name, comparison));
            return member;
        }

        public override EventInfo[] GetEvents(BindingFlags bindingAttr)
        {
            var events = (bindingAttr.HasFlag(BindingFlags.DeclaredOnly) ? _declaredEvents.Value : _events.Value).OfType<EventInfo>();
            // Whether an event is static or public is judged by its add accessor, non-public
            // included. The same Static/FlattenHierarchy rule as for methods applies.
            var instance = events.
                Where(eventInfo => bindingAttr.HasFlag(BindingFlags.Instance) && !eventInfo.GetAddMethod(true).IsStatic || (bindingAttr.HasFlag(BindingFlags.Static) && eventInfo.GetAddMethod(true).IsStatic &&
                    (bindingAttr.HasFlag(BindingFlags.FlattenHierarchy) || eventInfo.DeclaringType == this))).
                Where(eventInfo => (bindingAttr.HasFlag(BindingFlags.Public) && eventInfo.GetAddMethod(true).IsPublic) || (bindingAttr.HasFlag(BindingFlags.NonPublic) && !eventInfo.GetAddMethod(true).IsPublic));

            return instance.ToArray();
        }
        #endregion

        #region Fields
        protected virtual FieldInfo[] LoadDeclaredFields() { return new FieldInfo[0]; }
        private FieldInfo[] LoadFields() { return LoadBaseMembers(_declaredFields.Value, (module, declaringType, reflectedType) => module.QueryFieldsForTypeDef(declaringType, reflectedType)); }
        public override FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            var members = GetFields(bindingAttr);
            // An empty filtered list returns null at once; otherwise the first field whose name
            // matches, with IgnoreCase honoured, wins.
            if (members.Length == 0) return null;
            var comparison = bindingAttr.HasFlag(BindingFlags.IgnoreCase)
                                 ? StringComparison.OrdinalIgnoreCase
                                 : StringComparison.Ordinal;
            var member = members.FirstOrDefault(f => string.Equals(name, f.Name, comparison));
            return member;
        }

        public override FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            // Fields expose IsStatic and IsPublic themselves, so no accessor lookup is needed.
            var fields = (bindingAttr.HasFlag(BindingFlags.DeclaredOnly) ? _declaredFields.Value : _fields.Value).OfType<FieldInfo>();
            var instance = fields.
                Where(f => bindingAttr.HasFlag(BindingFlags.Instance) && !f.IsStatic || (bindingAttr.HasFlag(BindingFlags.Static) && f.IsStatic &&
                           (bindingAttr.HasFlag(BindingFlags.FlattenHierarchy) || f.DeclaringType == this))).
                Where(f => (bindingAttr.HasFlag(BindingFlags.Public) && f.IsPublic) || (bindingAttr.HasFlag(BindingFlags.NonPublic) && !f.IsPublic));

            return instance.ToArray();
        }
        #endregion

        #region Nested types
        protected virtual Type[] LoadDeclaredNestedTypes() { return new Type[0]; }
        /// <summary>
        /// Nested types have no Lazy cache: every call to GetNestedTypes runs
        /// LoadDeclaredNestedTypes again and repeats the base-chain walk.
        /// </summary>
        private Type[] LoadNestedTypes() { return LoadBaseMembers(LoadDeclaredNestedTypes(), (module, declaringType, reflectedType) => module.QueryNestedTypesForTypeDef(declaringType, reflectedType)); }
        public override Type GetNestedType(string name, BindingFlags bindingAttr)
        {
            var types = GetNestedTypes(bindingAttr);
            if (types.Length == 0) return null;
            var comparison = bindingAttr.HasFlag(BindingFlags.IgnoreCase)
                                 ? StringComparison.OrdinalIgnoreCase
                                 : StringComparison.Ordinal;
            var member = types.FirstOrDefault(t => string.Equals(name, t.Name, comparison));
            return member;
        }

        public override Type[] GetNestedTypes(BindingFlags bindingAttr)
        {
            var nested = (bindingAttr.HasFlag(BindingFlags.DeclaredOnly) ? LoadDeclaredNestedTypes() : LoadNestedTypes()).OfType<Type>();
            // Nested types are filtered only by visibility; the Instance and Static flags play no
            // part.
            var instance = nested.Where(t => (bindingAttr.HasFlag(BindingFlags.Public) && t.IsPublic) || (bindingAttr.HasFlag(BindingFlags.NonPublic) && !t.IsPublic));
            return instance.ToArray();
        }
        #endregion

        /// <summary>
        /// No interfaces are reported, so GetInterfaces is always empty and GetInterface always
        /// returns null.
        /// </summary>
        public override Type[] GetInterfaces() { return new Type[0]; }
        public override Type GetInterface(string name, bool ignoreCase) { return null; }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            // The module answers from this type's metadata token; inherit is passed through so the
            // module decides whether base types count.
            return CliModule.IsAttributeDefinedOn(MetadataToken, attributeType, inherit);
        }

        /// <summary>
        /// Attribute objects are never constructed from metadata; GetCustomAttributesData and
        /// IsDefined answer instead.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit) { throw new NotSupportedException(); }
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { throw new NotSupportedException(); }

        /// <summary>
        /// Nothing read from metadata can be invoked.
        /// </summary>
        public override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
        {
            throw new NotSupportedException();
        }
    }
}
