/*
 * An attribute with no members that can be placed only on properties.
 */
using System;

namespace Mivenor.Relational
{
	[AttributeUsage(AttributeTargets.Property)]
	public class QueryableAttribute : Attribute
	{
	}
}
