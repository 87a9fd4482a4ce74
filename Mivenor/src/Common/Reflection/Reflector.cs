using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Mivenor.Common.Reflection
{
    /// <summary>
    /// Reflection services: members read by name, type tests, bindings and calls to generic methods.
    /// </summary>
    public static class Reflector
    {
        const BindingFlags AnyStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// Returns an independent (deep) copy of a serializable object.
        /// </summary>
        public static T Clone<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T) formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Reads the value of the named public property or field of the instance.
        /// </summary>
        public static object Read(this object instance, string memberName)
        {
            var type = instance.GetType();
            var property = type.GetProperty(memberName);
            if (property != null) return property.GetValue(instance, null);
            var field = type.GetField(memberName);
            if (field != null) return field.GetValue(instance);
            throw new ReflectorException("Type {0} does not contain a definition for member {1}", type.FullName, memberName);
        }

        /// <summary>
        /// The declared type of the named property or field.
        /// </summary>
        public static Type GetMemberType(Type type, string memberName)
        {
            var property = type.GetProperty(memberName);
            if (property != null) return property.PropertyType;
            var field = type.GetField(memberName);
            if (field != null) return field.FieldType;
            throw new ReflectorException("Type {0} does not contain a definition for member {1}", type.FullName, memberName);
        }

        /// <summary>
        /// The named property, or null when the type has none and throwIfMissing is false.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(Type type, string propertyName, bool throwIfMissing)
        {
            var property = type.GetProperty(propertyName);
            if (property == null && throwIfMissing)
                throw new ReflectorException("Type {0} does not contain a definition for property {1}", type.FullName, propertyName);
            return property;
        }

        public static MemberAssignment GetPropertyBindExpression(Type type, string propertyName, Expression value)
        {
            return Expression.Bind(GetPropertyInfo(type, propertyName, true), value);
        }

        /// <summary>
        /// Calls a static generic method, public or not, chosen by name, number of generic arguments and number of
        /// arguments.
        /// </summary>
        public static object CallMethod(Type type, string methodName, object[] arguments, Type[] genericArguments)
        {
            var method = type.GetMethods(AnyStatic).Single(m => m.Name == methodName && m.IsGenericMethodDefinition
                && m.GetGenericArguments().Length == genericArguments.Length && m.GetParameters().Length == arguments.Length);
            return method.MakeGenericMethod(genericArguments).Invoke(null, arguments);
        }

        public static bool ImplementsInterface(Type type, Type interfaceType)
        {
            return type.GetInterfaces().Contains(interfaceType);
        }

        public static IEnumerable<PropertyInfo> GetPropertyInfoList(Type type)
        {
            return type.GetProperties();
        }

        /// <summary>
        /// The first generic argument of the named property's type, or null when that type is not generic.
        /// </summary>
        public static Type GetGenericTypeArgument(Type type, string propertyName)
        {
            var propertyType = GetPropertyInfo(type, propertyName, true).PropertyType;
            return propertyType.IsGenericType ? propertyType.GetGenericArguments().First() : null;
        }

        public static Type GetCollectionElementType(IEnumerable collection)
        {
            return collection.GetType().GetGenericArguments().First();
        }

        public static bool InheritsFrom(Type type, Type baseType)
        {
            return type.IsSubclassOf(baseType);
        }

        /// <summary>
        /// True when a value of the type can be cast to baseType: a base class or an implemented interface.
        /// </summary>
        public static bool HasBaseTypeOf(this Type type, Type baseType)
        {
            return type != baseType && baseType.IsAssignableFrom(type);
        }

        /// <summary>
        /// True for generic types that are IEnumerable&lt;T&gt;; false for strings, arrays and non-generic collections.
        /// </summary>
        public static bool IsEnumerable(this Type type)
        {
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)));
        }

        /// <summary>
        /// Resolves an assembly-qualified type name.
        /// </summary>
        public static Type GetType(string typeName)
        {
            return Type.GetType(typeName, true);
        }
    }
}
