/*
 * Chooses among candidate methods or properties by argument types, for reflection objects whose
 * types may come from a different loader than the runtime's. One shared instance holds a table of
 * widening conversions between primitive types. IsAssignable consults that table after identity
 * and IsAssignableFrom, and SelectMethod falls back to it when no candidate's parameter types
 * match exactly. SelectProperty reuses SelectMethod on property getters, and the other Binder
 * operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace Melravik.Mirror.CliMetadata
{
    class CliBinder : Binder
    {
        /// <summary>
        /// Created once in the static constructor; the constructor is private, so this is the only
        /// instance.
        /// </summary>
        public static readonly CliBinder Instance;

        /// <summary>
        /// Maps a primitive source type to the types it may widen to; it is filled in the
        /// constructor and only read afterwards. A type without an entry, such as Double, widens to
        /// nothing through this table.
        /// </summary>
        Dictionary<Type, Type[]> conversionLists;

        static CliBinder()
        {
            Instance = new CliBinder();
        }

        CliBinder()
        {
            conversionLists = new Dictionary<Type, Type[]>();

            conversionLists[SystemTypes.Char] = new[] {
                SystemTypes.UInt16,
                SystemTypes.UInt32,
                SystemTypes.Int32,
                SystemTypes.UInt64,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.Byte] = new[] {
                SystemTypes.Char,
                SystemTypes.UInt16,
                SystemTypes.Int16,
                SystemTypes.UInt32,
                SystemTypes.Int32,
                SystemTypes.UInt64,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.SByte] = new[] {
                SystemTypes.Int16,
                SystemTypes.Int32,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.UInt16] = new[] {
                SystemTypes.UInt32,
                SystemTypes.Int32,
                SystemTypes.UInt64,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.Int16] = new[] {
                SystemTypes.Int32,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.UInt32] = new[] {
                SystemTypes.UInt64,
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.Int32] = new[] {
                SystemTypes.Int64,
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.UInt64] = new[] {
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.Int64] = new[] {
                SystemTypes.Single,
                SystemTypes.Double
            };
            conversionLists[SystemTypes.Single] = new[] {
                SystemTypes.Double
            };
        }

        public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] names, out object state)
        {
            throw new NotSupportedException();
        }

        public override object ChangeType(object value, Type type, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override void ReorderArgumentArray(ref object[] args, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Identity is checked first, then IsAssignableFrom, then the widening table. Int16 to
        /// Int64 is found in Int16's list and yields true, while Int64 to Int32 is not in Int64's
        /// list and yields false.
        /// </summary>
        public bool IsAssignable(Type fromType, Type toType)
        {
            if (fromType == null) throw new ArgumentNullException("fromType");
            if (toType == null) throw new ArgumentNullException("toType");

            if (fromType == toType) // kludge
                return true;
            if (toType.IsAssignableFrom(fromType))
                return true;
            Type[] convertList;
            if (conversionLists.TryGetValue(fromType, out convertList))
            {
                if (convertList.Contains(toType))
                    return true;
            }
            return false;
        }

        public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers)
        {
            // With no argument types the first candidate is returned, or null when match is empty.
            if (types == null)
                return match.FirstOrDefault();
            MethodBase result = null;
            foreach (var method in match)
            {
                var parameters = method.GetParameters();
                // Only candidates with exactly as many parameters as argument types are
                // considered, so optional or params parameters never absorb missing or extra
                // arguments.
                if (parameters.Length == types.Length)
                {
                    bool matched = true;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Type type = types[i];
                        Type parameterType = parameters[i].ParameterType;
                        // Types are compared by assembly-qualified name rather than by reference,
                        // so two Type objects that describe the same type from different loaders
                        // count as an exact match.
                        if (type.AssemblyQualifiedName != parameterType.AssemblyQualifiedName)
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        result = method;
                        break;
                    }
                }
            }
            // This second pass runs only when no exact match exists: the first candidate in match
            // order whose every parameter accepts its argument through IsAssignable wins, with no
            // ranking. For an Int32 argument and candidates taking Int64 then Double, the Int64
            // one is picked; with the order swapped, the Double one is.
            if (result == null)
            {
                foreach (MethodBase method in match)
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length == types.Length)
                    {
                        bool matched = true;
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            Type type = types[i];
                            Type parameterType = parameters[i].ParameterType;
                            if (!IsAssignable(type, parameterType))
                            {
                                matched = false;
                                break;
                            }
                        }
                        if (matched)
                        {
                            result = method;
                            break;
                        }
                    }
                }
            }
            // Null when neither pass finds a candidate; modifiers and binding flags do not
            // influence the result.
            return result;
        }

        public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
        {
            // Without index types the first candidate is taken; it throws when match is empty.
            // With them, the property whose getter SelectMethod picks for those types is taken.
            if (indexes == null)
                return match[0];
            // Kept unfiltered so that each getter sits at its property's index in match; a
            // property without a getter leaves a null there.
            var getters = match.Select(p => (MethodBase)p.GetGetMethod(true)).ToArray();
            var getter = SelectMethod(bindingAttr, getters.Where(g => g != null).ToArray(), indexes, modifiers);
            // IndexOf on the unfiltered array maps the chosen getter back to its property;
            // returnType is never consulted.
            return getter == null ? null : match[Array.IndexOf(getters, getter)];
        }
    }
}
