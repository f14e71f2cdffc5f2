/*
 * Lives as a remotable MarshalByRefObject that holds live objects and hands out SandboxObjectRef
 * handles instead of the objects themselves. Types and members arrive as serializable refs and are
 * resolved through a reflection load context created with this instance. Objects can be created
 * with a parameterless constructor, parsed from text, returned by invoked methods or constructors,
 * or read from fields. Non-null results of creation, invocation and field reads are kept in an
 * internal list. Exceptions thrown while invoking are converted to SandboxException before
 * leaving.
 */
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Melravik.PeInspector.Sandbox
{
    internal class ObjectSandbox
        : MarshalByRefObject, IObjectSandbox
    {
        /// <summary>
        /// Holds a reference to each object added through AddObject for as long as this instance
        /// lives.
        /// </summary>
        private List<SandboxObject> _objects;
        private IAssemblyLoadContext _loadContext;

        public ObjectSandbox()
        {
            _objects = new List<SandboxObject>();
            _loadContext = new ReflectionLoadContext();
        }

        /// <summary>
        ///     This returns null so that the .NET remoting lease never expires
        ///     and the instance stays available for as long as the AppDomain
        ///     is loaded.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public SandboxObjectRef CreateObject(TypeRef typeRef)
        {
            if (typeRef == null) throw new ArgumentNullException("typeRef");
            Type type = typeRef.Resolve(_loadContext);
            // Needs a public parameterless constructor unless the type is a value type; otherwise
            // Activator throws.
            var obj = Activator.CreateInstance(type);
            var sboxObj = AddObject(obj);
            var objRef = sboxObj.CreateRef();

            return objRef;
        }

        /// <summary>
        /// Wraps the object and records it in _objects; callers then create the ref that is handed
        /// out.
        /// </summary>
        private SandboxObject AddObject(object obj)
        {
            var sboxObj = new SandboxObject(obj);
            _objects.Add(sboxObj);
            return sboxObj;
        }

        public SandboxObjectRef Parse(string text, TypeRef typeRef)
        {
            if (typeRef == null) throw new ArgumentNullException("typeRef");
            object obj;
            var type = typeRef.Resolve(_loadContext);

            // Checked in order: a string passes through unchanged, an enum is parsed by name
            // ignoring case, then a conversion from string found by FindConversion is tried, and
            // only then a TypeConverter. If none applies, an ArgumentException is thrown.
            if (type == typeof(string))
            { obj = text; }

            else if (type.IsEnum)
            { obj = Enum.Parse(type, text, true); }

            else
            {
                var fromStringConversion = ReflectionExtensions.FindConversion(
                    typeof(string), type, true);
                if (fromStringConversion != null)
                {
                    obj = fromStringConversion.Convert(text);
                }
                else
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(type);
                    if (converter != null && converter.CanConvertFrom(typeof(string)))
                    { obj = converter.ConvertFrom(text); }
                    else
                    {
                        throw new ArgumentException("There is no conversion from a " +
                            "string to the target type, and the target type does not" +
                            " have a type converter.");
                    }
                }
            }

            var sboxObj = new SandboxObject(obj);
            var objRef = sboxObj.CreateRef();

            return objRef;
        }

        public SandboxObjectRef Invoke(MemberRef methodRef, SandboxObjectRef instanceRef, SandboxObjectRef[] arguments)
        {
            if (methodRef == null) throw new ArgumentNullException("methodRef");

            // unwrap all the sandboxRef instances
            object[] actualArguments = Array.ConvertAll(
                arguments,
                delegate(SandboxObjectRef argRef)
                {
                    // argRef could be null with an unparsed argument
                    return argRef != null ? argRef.sandboxObject.Object : null;
                });

            // find the method
            MemberInfo method = methodRef.Resolve(_loadContext);

            object returnValue;
            // invoke thru reflection
            try
            {
                returnValue = InvokeCore(instanceRef, actualArguments, method);
            }
            catch (TargetInvocationException ex)
            {
                throw new SandboxException(ex.InnerException);
            }
            catch (Exception ex)
            {
                throw new SandboxException(ex);
            }

            // A null result, including a void method's, yields no ref. Any other value, boxed
            // value types included, is stored and returned as a new ref.
            if (returnValue == null)
            {
                return null;
            }
            else
            {
                var sboxObject = AddObject(returnValue);
                var objectRef = sboxObject.CreateRef();

                return objectRef;
            }
        }

        private static object InvokeCore(SandboxObjectRef instanceRef, object[] actualArguments, MemberInfo member)
        {
            object returnValue = null;

            switch (member.MemberType)
            {
                case MemberTypes.Constructor:
                    {
                        var asConstructor = (ConstructorInfo)member;

                        // instanceRef is ignored here because constructors are
                        // not called on an instance
                        returnValue = asConstructor.Invoke(actualArguments);

                        break;
                    }

                case MemberTypes.Method:
                    {
                        var asMethod = (MethodInfo)member;

                        // A null instance is what reflection expects for static methods.
                        object instance = instanceRef != null ? instanceRef.sandboxObject.Object : null;
                        returnValue = asMethod.Invoke(instance, actualArguments);

                        break;
                    }

                default:
                    throw new ArgumentException("The provided MemberRef does not reference a method.");
            }
            return returnValue;
        }

        public string RefreshText(SandboxObject obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            // Recomputes the object's text before returning it, so the caller gets text for the
            // object's current state.
            obj.UpdateText();
            return obj.ObjectText;
        }

        public SandboxObjectRef GetField(MemberRef fieldRef, SandboxObjectRef instanceRef)
        {
            if (fieldRef == null) throw new ArgumentNullException("fieldRef");

            MemberInfo member = fieldRef.Resolve(_loadContext);
            FieldInfo field = member as FieldInfo;
            object returnValue = null;
            if (field == null)
            {
                throw new ArgumentException(
                    "The provided MemberRef does not reference a field.");
            }

            // With no instance ref the instance is null, which is what FieldInfo.GetValue takes
            // for a static field.
            object instance = instanceRef != null ? instanceRef.sandboxObject?.Object : null;
            returnValue = field.GetValue(instance);

            if (returnValue == null)
            {
                return null;
            }
            else
            {
                var sboxObject = AddObject(returnValue);
                var objectRef = sboxObject.CreateRef();

                return objectRef;
            }
        }
    }
}
