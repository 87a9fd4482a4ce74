/*
 * Converts runtime values to a requested type through two ConvertValue overloads, one generic and
 * one taking a Type, which try the same steps in the same order. Each first returns the value when
 * the types already match. It then looks in a shared table of special conversions, and after that
 * converts element by element when both types are enumerable. Otherwise it uses a one-argument
 * constructor on the target when the value is not IConvertible, or Convert.ChangeType when it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using Mivenor.Common.Reflection;
using Mivenor.Relational.Provider;

namespace Mivenor.Common
{
	/// <summary>
	/// A class devoted to casting values from one type to another.
	/// </summary>
	public class TypeCaster
	{
		/// <summary>
		/// The outer key is the value's runtime type and the inner key is the target type; each
		/// lambda receives the actual target type and the value. Enum entries are keyed by
		/// System.Enum and are reached through the target's BaseType. So for some enum Color, a
		/// string "Red" finds no Color key, falls to typeof(Enum) and runs Enum.Parse(Color,
		/// "Red"). A blank or whitespace string bound for DateTime becomes
		/// SqlDateTime.MinValue.Value instead of going to DateTime.Parse.
		/// </summary>
		static Dictionary<Type, Dictionary<Type, Func<Type, object, object>>> _specialConversions = new Dictionary<Type, Dictionary<Type, Func<Type, object, object>>>
		{
			{ typeof (DBNull), new Dictionary<Type, Func<Type, object, object>>
				{
					{ typeof(DateTime), (t, o) => SqlDateTime.MinValue.Value },
					{ typeof(bool), (t, o) => false },
					{ typeof(short), (t, o) => (short) 0 },
					{ typeof(int), (t, o) => 0 },
					{ typeof(long), (t, o) => 0L },
					{ typeof(float), (t, o) => 0.0f},
					{ typeof(double), (t, o) => 0.0},
					{ typeof(decimal), (t, o) => new decimal(0) },
					{ typeof(string), (t, o) => null },
					{ typeof(Enum), (t, o) => Enum.ToObject(t, 0) },
					{ typeof(DateTime?), (t, o) => null },
					{ typeof(bool?), (t, o) => null },
					{ typeof(short?), (t, o) => null },
					{ typeof(int?), (t, o) => null },
					{ typeof(long?), (t, o) => null },
					{ typeof(float?), (t, o) => null },
					{ typeof(double?), (t, o) => null },
					{ typeof(decimal?), (t, o) => null },
					{ typeof(uint?), (t, o) => null },
					{ typeof(byte?), (t, o) => null }
				}
			},
			{ typeof (string), new Dictionary<Type, Func<Type, object, object>>
				{ 
                    { typeof(Guid), (t, o) => new Guid(o.ToString()) },
					{ typeof(DateTime), (t, o) =>(string.IsNullOrEmpty(o.ToString().Trim()) ? SqlDateTime.MinValue.Value : DateTime.Parse(o.ToString())) },
					{ typeof(Enum), (t, o) => Enum.Parse(t, o.ToString()) }
				}
			},
			{ typeof(short), new Dictionary<Type,Func<Type, object, object>>
				{
					{ typeof(Enum), (t, o) => Enum.ToObject(t, Convert.ChangeType(o, typeof(int))) }
				}
			},
			{ typeof(int), new Dictionary<Type,Func<Type, object, object>>
				{
					{ typeof(Enum), (t, o) => Enum.ToObject(t, Convert.ChangeType(o, typeof(int))) },
                    { typeof(int?), (t, o) => (int?)o }
				}
			},
			{ typeof(long), new Dictionary<Type,Func<Type, object, object>>
				{
					{ typeof(Enum), (t, o) => Enum.ToObject(t, Convert.ChangeType(o, Enum.GetUnderlyingType(t))) }
				}
			},
			{ typeof(byte), new Dictionary<Type,Func<Type, object, object>>
				{
					{ typeof(Enum), (t, o) => Enum.ToObject(t, o) }
				}
			}
		};

		/// <summary>
		/// Maps open generic interfaces to the concrete types that EnsureConcreteEnumerable builds
		/// in their place.
		/// </summary>
		static Dictionary<Type, Type> _concreteTypes = new Dictionary<Type, Type>
             {
                 { typeof(IList<>), typeof(StatefulList<>)},
                 { typeof(ICollection<>), typeof(StatefulCollection<>)}
             };

		/// <summary>
		/// Retrieves a MethodInfo object representing the generic "ConvertValue" method defined in TypeCaster.
		/// </summary>
		/// <param name="expectedType">The type with which the method will be constructed.</param>
		/// <returns></returns>
		public static MethodInfo GetConvertMethodInfo(Type expectedType)
		{
			// Finds the method by name and by a parameter list of exactly expectedType, then
			// closes it with expectedType as its type argument.
			return typeof(TypeCaster).GetMethod("ConvertValue", BindingFlags.Public | BindingFlags.Static, null, new[] { expectedType }, null).MakeGenericMethod(new[] { expectedType });
		}

		/// <summary>
		/// Converts a value into a new type.
		/// </summary>
		/// <typeparam name="T">The expected type to which the value should be converted.</typeparam>
		/// <param name="value">The value to convert.</param>
		/// <returns></returns>
		public static T ConvertValue<T>(object value)
		{
			// Null yields default(T): null for reference and nullable types, zero or false for
			// other value types.
			if (value == null) return default(T);

			var expectedType = typeof(T);
			var valueType = value.GetType();

			if (valueType.Equals(expectedType) || valueType.HasBaseTypeOf(expectedType)) return (T) value;

			var iconvertible = value as IConvertible;
			if (_specialConversions.ContainsKey(valueType))
			{
				try
				{
					// The exact target type is tried before its base type. BaseType is null for
					// interfaces and object, so the fallback then repeats the same lookup. An
					// InvalidCastException from a lambda is rethrown as a general Exception that
					// names both types and the value. When neither key matches, conversion carries
					// on below.
					if (_specialConversions[valueType].ContainsKey(expectedType)) return (T)_specialConversions[valueType][expectedType](expectedType, value);
					var baseType = expectedType.BaseType ?? expectedType;
					if (_specialConversions[valueType].ContainsKey(baseType))
						return (T)_specialConversions[valueType][baseType](expectedType, value);
				}
				catch (InvalidCastException)
				{
					throw new Exception(string.Format("An invalid cast attempt occurred in Type Caster trying to cast ({0}) {1} to {2}.", 
						valueType.FullName,
						value,
						expectedType.FullName));
				}
			}

			T expectedInstance;

			if (valueType.IsEnumerable() && expectedType.IsEnumerable())
			{
				var valueEnumerable = value as IEnumerable;
				var genericType = expectedType.GetGenericArguments().First();

				// Elements are converted one by one to the first generic argument of T, so T must
				// be generic or First() throws; an interface T is built as its mapped concrete list.
				var items = Reflector.CallMethod(typeof(TypeCaster), "CastTo", new object[] { CastTo(valueEnumerable, genericType) }, new[] { genericType });
				// The List from CastTo<T> is passed to a one-argument constructor of the concrete
				// type; when none matches, NewInstance returns null.
				expectedInstance = (T)NewInstance(items, EnsureConcreteEnumerable(expectedType));
			}
			else if (iconvertible == null) expectedInstance = NewInstance<T>(value);
			else
			{
				// Values that are not IConvertible went to a constructor of T instead, giving
				// default(T) when none takes the value's type. Here the InvalidCastException from
				// Convert.ChangeType propagates unchanged.
				try
				{
					expectedInstance = (T)Convert.ChangeType(value, expectedType);
				}
				catch (InvalidCastException)
				{
					throw;
				}
			}
			return expectedInstance;
		}

		/// <summary>
		/// Converts a value into a new type.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="expectedType">The type to which we should convert the value.</param>
		/// <returns></returns>
		public static object ConvertValue(object value, Type expectedType)
		{
			// Unlike the generic overload, this returns null even when expectedType is a value
			// type.
			if (value == null) return null;

			var valueType = value.GetType();

			// Only exact equality short-circuits here; there is no base-type check, though
			// TypeEquivalenceComparer is consulted after the special table.
			if (valueType.Equals(expectedType)) return Convert.ChangeType(value, expectedType);

			var iconvertible = (value as IConvertible);
			object expectedInstance = null;

			if (_specialConversions.ContainsKey(valueType))
			{
				try
				{
					if (_specialConversions[valueType].ContainsKey(expectedType)) return _specialConversions[valueType][expectedType](expectedType, value);
					var baseType = expectedType.BaseType ?? expectedType;
					if (_specialConversions[valueType].ContainsKey(baseType))
						return _specialConversions[valueType][baseType](expectedType, value);
				}
				catch (InvalidCastException)
				{
					throw new Exception(string.Format("An invalid cast attempt occurred in Type Caster trying to cast ({0}) {1} to {2}.",
						valueType.FullName,
						value,
						expectedType.FullName));
				}
			}

			var typeComparer = new TypeEquivalenceComparer();

			if (typeComparer.Equals(valueType, expectedType)) expectedInstance = value;
			else if (valueType.IsEnumerable() && expectedType.IsEnumerable())
			{
				var valueEnumerable = value as IEnumerable;
				var genericType = expectedType.GetGenericArguments().First();
				var concreteExpectedType = EnsureConcreteEnumerable(expectedType);
				// The source goes straight to CastTo<T>, so elements are cast, not converted. Each
				// must already be of genericType, or Enumerable.Cast throws InvalidCastException
				// while the list is built.
				var result = Reflector.CallMethod(typeof (TypeCaster), "CastTo", new object[] {valueEnumerable}, new[] {genericType});
				expectedInstance = NewInstance(result, concreteExpectedType);
			}
			else if (iconvertible == null) expectedInstance = NewInstance(value, expectedType);
			else
			{
				try
				{
					expectedInstance = Convert.ChangeType(value, expectedType);
				}
				catch (InvalidCastException)
				{
					throw;
				}
			}
			return expectedInstance;
		}

		/// <summary>
		/// Materializes the sequence as a List&lt;T&gt;, the argument type that the constructor
		/// search in NewInstance must match.
		/// </summary>
		internal static List<T> CastTo<T>(IEnumerable source) { return source.Cast<T>().ToList(); }

		internal static IEnumerable CastTo(IEnumerable source, Type expectedElementType)
		{
			// Lazy: elements convert only when enumerated, inside CastTo<T>'s ToList, and each
			// must be IConvertible or already of expectedElementType.
			foreach (var obj in source) yield return Convert.ChangeType(obj, expectedElementType);
		}

		internal static Type EnsureConcreteEnumerable(Type expectedType)
		{
			// For example, IList<int> becomes StatefulList<int>. Any other generic interface has
			// no entry, so the indexer throws KeyNotFoundException. Classes and non-generic types
			// pass through unchanged.
			if (expectedType.IsInterface && expectedType.IsGenericType)
			{
				var genericParam = expectedType.GetGenericArguments().First();
				return _concreteTypes[expectedType.GetGenericTypeDefinition()].MakeGenericType(genericParam);
			}
			return expectedType;
		}

		internal static T NewInstance<T>(object parameter)
		{
			// parameter must be non-null because its runtime type drives the constructor search.
			var constructor = GetConstructor(typeof(T), parameter.GetType());

			return constructor == null ? default(T) : (T)constructor.Invoke(new[] { parameter });
		}

		internal static object NewInstance(object parameter, Type expectedType)
		{
			var constructor = GetConstructor(expectedType, parameter.GetType());

			return constructor == null ? null : constructor.Invoke(new[] { parameter });
		}

		internal static ConstructorInfo GetConstructor(Type expectedType, Type argument)
		{
			var equivalency = new TypeEquivalenceComparer();
			// GetConstructors lists only public instance constructors. The first one with a single
			// parameter that TypeEquivalenceComparer equates to argument wins.
			return (from c in expectedType.GetConstructors() where c.GetParameters().Length == 1 where equivalency.Equals(c.GetParameters().First().ParameterType, argument) select c).FirstOrDefault();
		}
	}
}
