/*
 * Answers WCF's known-type queries by walking, breadth first, from the parameter and return types
 * of service operations through their member and base types, and collecting every serializable
 * subclass met on the way, plus all types registered at runtime. GetKnownTypes is the entry point;
 * it caches one result per attribute provider, or a single result when the provider is null.
 * RegisterKnownTypes adds to the shared registered set under a lock and drops both result caches,
 * so only later queries see the new types. Per-assembly type lists are cached separately and never
 * cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Provides the known types of the web services (see <see cref="ServiceKnownTypeAttribute" />): every serializable
    /// type that derives from a type an operation or one of its data types declares, together with the types that were
    /// registered at runtime (for example the configuration types of add-ins).
    /// </summary>
    public static class KnownTypesManager
    {
        /// <summary>
        /// Guards _RegisteredTypes; CollectKnownTypes takes a snapshot under it, so registration
        /// can run while results are being computed.
        /// </summary>
        private static readonly object _SyncRoot = new object();

        /// <summary>
        /// Types added through RegisterKnownTypes, kept for the life of the process; the set
        /// ignores duplicates.
        /// </summary>
        private static readonly HashSet<Type> _RegisteredTypes = new HashSet<Type>();

        /// <summary>
        /// Computed results per contract, operation or type; emptied on each registration.
        /// </summary>
        private static readonly ConcurrentDictionary<ICustomAttributeProvider, Type[]> _Cache = new ConcurrentDictionary<ICustomAttributeProvider, Type[]>();

        /// <summary>
        /// The loadable types of each assembly searched so far; kept across registrations because
        /// an assembly's types do not change.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, Type[]> _AssemblyTypes = new ConcurrentDictionary<Assembly, Type[]>();

        /// <summary>
        /// Result for a null provider, covering all contracts of this assembly; reset to null on
        /// each registration.
        /// </summary>
        private static Type[] _KnownTypesOfAllContracts;

        /// <summary>
        /// Adds types that are known to every web service from now on.
        /// </summary>
        public static void RegisterKnownTypes(IEnumerable<Type> types)
        {
            // A null sequence throws, while null elements inside it are skipped by the filter
            // below.
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            lock (_SyncRoot)
            {
                foreach (Type type in types.Where(t => t != null))
                {
                    _RegisteredTypes.Add(type);
                }

                // Both caches are dropped so the next query recomputes with the new types.
                _Cache.Clear();
                _KnownTypesOfAllContracts = null;
            }
        }

        /// <summary>
        /// Called by WCF for each <see cref="ServiceKnownTypeAttribute" /> that names this class.
        /// </summary>
        /// <param name="provider">
        /// The service contract, operation or type that carries the attribute. Some WCF implementations (Mono) pass
        /// <see langword="null" />; then the known types of every type of this assembly that names this class in a
        /// <see cref="ServiceKnownTypeAttribute" /> are returned.
        /// </param>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            if (provider != null)
            {
                // GetOrAdd may run the factory more than once under concurrent calls, but only one
                // result is stored and returned for a provider.
                return _Cache.GetOrAdd(provider, p => CollectKnownTypes(GetRootTypes(p)));
            }

            // Read into a local once, so a reset by a concurrent registration between the check
            // and the return cannot make this method return null.
            Type[] knownTypes = _KnownTypesOfAllContracts;
            if (knownTypes == null)
            {
                // Roots are the types of this assembly that carry a ServiceKnownTypeAttribute
                // naming this class; interfaces among them expand to their operation signatures.
                IEnumerable<Type> roots = _AssemblyTypes.GetOrAdd(typeof(KnownTypesManager).Assembly, GetLoadableTypes)
                                                        .Where(type => type.GetCustomAttributes<ServiceKnownTypeAttribute>(true).Any(attribute => attribute.DeclaringType == typeof(KnownTypesManager)))
                                                        .SelectMany(GetRootTypes);
                knownTypes = CollectKnownTypes(roots);
                _KnownTypesOfAllContracts = knownTypes;
            }

            return knownTypes;
        }

        private static Type[] CollectKnownTypes(IEnumerable<Type> rootTypes)
        {
            Type[] registeredTypes;
            lock (_SyncRoot)
            {
                registeredTypes = _RegisteredTypes.ToArray();
            }

            var visitedTypes = new HashSet<Type>();
            var knownTypes = new HashSet<Type>(registeredTypes);
            // Registered types are walked too, so their members and subclasses become known as
            // well.
            var pending = new Queue<Type>(rootTypes.Concat(registeredTypes));
            while (pending.Count > 0)
            {
                Type type = pending.Dequeue();
                foreach (Type candidate in Unwrap(type))
                {
                    // Skips primitives, enums, framework and generic-parameter types, and any type
                    // already visited, which ends cycles such as a type that refers to itself.
                    if (!IsDataType(candidate) || !visitedTypes.Add(candidate))
                    {
                        continue;
                    }

                    // Member types are only walked; only subclasses and registered types enter the
                    // result.
                    foreach (Type memberType in GetMemberTypes(candidate))
                    {
                        pending.Enqueue(memberType);
                    }

                    // GetDerivedTypes returns all descendants at once; each is also queued so its
                    // own members are walked.
                    foreach (Type derivedType in GetDerivedTypes(candidate))
                    {
                        knownTypes.Add(derivedType);
                        pending.Enqueue(derivedType);
                    }
                }
            }

            return knownTypes.ToArray();
        }

        private static IEnumerable<Type> GetRootTypes(ICustomAttributeProvider provider)
        {
            if (provider is Type type)
            {
                // For a service contract, the roots are the signature types of every method of it
                // and of the interfaces it inherits; any other type is its own root.
                return type.IsInterface
                           ? new[] { type }.Concat(type.GetInterfaces())
                                           .SelectMany(contract => contract.GetMethods())
                                           .SelectMany(GetSignatureTypes)
                           : new[] { type };
            }

            if (provider is MethodInfo method)
            {
                return GetSignatureTypes(method);
            }

            // Other providers give no roots, so the result then holds only the registered types
            // and what the walk reaches from them.
            return Enumerable.Empty<Type>();
        }

        private static IEnumerable<Type> GetSignatureTypes(MethodInfo method)
        {
            // ref and out parameters are reduced to their element type; a void return type is
            // dropped later by Unwrap.
            return method.GetParameters()
                         .Select(parameter => parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType)
                         .Concat(new[] { method.ReturnType });
        }

        /// <summary>
        /// Returns the type itself, the element type of an array and the type arguments of a generic type, recursively.
        /// </summary>
        private static IEnumerable<Type> Unwrap(Type type)
        {
            if (type == null || type == typeof(void))
            {
                yield break;
            }

            // Covers arrays, pointers and by-ref types; the array itself is not yielded, so Foo[]
            // yields only Foo.
            if (type.HasElementType)
            {
                foreach (Type elementType in Unwrap(type.GetElementType()))
                {
                    yield return elementType;
                }

                yield break;
            }

            // For example Dictionary<string, Foo> yields string, Foo and then the dictionary type;
            // string and the dictionary are later dropped by IsDataType as framework types.
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments().SelectMany(Unwrap))
                {
                    yield return argument;
                }
            }

            yield return type;
        }

        private static bool IsDataType(Type type)
        {
            // Non-primitive structs still pass and have their members walked, though
            // GetDerivedTypes finds no subclasses for them.
            return !type.IsGenericParameter && !type.IsPrimitive && !type.IsEnum && !IsFrameworkType(type);
        }

        private static bool IsFrameworkType(Type type)
        {
            string assemblyName = type.Assembly.GetName().Name;
            // Matches the core library and any assembly whose name is mscorlib or netstandard or
            // starts with System or Microsoft.
            return type.Assembly == typeof(object).Assembly ||
                   assemblyName == "mscorlib" ||
                   assemblyName == "netstandard" ||
                   assemblyName.StartsWith("System", StringComparison.Ordinal) ||
                   assemblyName.StartsWith("Microsoft", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns whether the data contract serializer can write an instance of the type: a concrete class that is
        /// marked as serializable or as a data contract, or a public class with a public parameterless constructor.
        /// </summary>
        private static bool IsSerializableClass(Type type)
        {
            // Types that cannot be instantiated directly are never returned: interfaces, abstract
            // and open generic types, and delegates.
            if (type.IsInterface || type.IsAbstract || type.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }

            return type.IsSerializable ||
                   type.IsDefined(typeof(DataContractAttribute), false) ||
                   type.IsDefined(typeof(CollectionDataContractAttribute), false) ||
                   ((type.IsPublic || type.IsNestedPublic) && type.GetConstructor(Type.EmptyTypes) != null);
        }

        private static IEnumerable<Type> GetMemberTypes(Type type)
        {
            if (type.IsInterface || type.ContainsGenericParameters)
            {
                return Enumerable.Empty<Type>();
            }

            // DeclaredOnly leaves out inherited members; they are reached instead through the base
            // type queued at the end.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            IEnumerable<Type> propertyTypes = type.GetProperties(flags)
                                                  .Where(property => property.GetIndexParameters().Length == 0 &&
                                                                     (property.GetMethod?.IsPublic == true || property.IsDefined(typeof(DataMemberAttribute), false)))
                                                  .Select(property => property.PropertyType);
            // Every field not marked NonSerialized is included for a Serializable type; otherwise
            // only public fields or those marked DataMember.
            IEnumerable<Type> fieldTypes = type.GetFields(flags)
                                               .Where(field => !field.IsNotSerialized && (field.IsPublic || type.IsSerializable || field.IsDefined(typeof(DataMemberAttribute), false)))
                                               .Select(field => field.FieldType);
            // Types named by KnownTypeAttribute on the type or its bases are followed as well.
            IEnumerable<Type> knownTypes = type.GetCustomAttributes<KnownTypeAttribute>(true)
                                               .Where(attribute => attribute.Type != null)
                                               .Select(attribute => attribute.Type);

            // Following the base type up the chain walks its declared members too; the chain ends
            // at framework types such as object, which IsDataType drops.
            return propertyTypes.Concat(fieldTypes).Concat(knownTypes).Concat(type.BaseType == null ? Enumerable.Empty<Type>() : new[] { type.BaseType });
        }

        private static IEnumerable<Type> GetDerivedTypes(Type baseType)
        {
            // Sealed types and value types cannot have subclasses.
            if (baseType.IsSealed || baseType.IsValueType)
            {
                return Enumerable.Empty<Type>();
            }

            Type definition = baseType.IsGenericType ? baseType.GetGenericTypeDefinition() : baseType;
            // Only two assemblies are searched, the one defining the base type and this one;
            // Distinct avoids scanning one twice. Subclasses elsewhere become known only through
            // RegisterKnownTypes.
            return new[] { definition.Assembly, typeof(KnownTypesManager).Assembly }
                   .Distinct()
                   .SelectMany(assembly => _AssemblyTypes.GetOrAdd(assembly, GetLoadableTypes))
                   .Where(type => type != baseType && !type.ContainsGenericParameters && baseType.IsAssignableFrom(type) && IsSerializableClass(type));
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that failed to load are null in the exception's Types array; the rest are
                // kept instead of losing the whole assembly.
                return ex.Types.Where(type => type != null).ToArray();
            }
        }
    }
}
