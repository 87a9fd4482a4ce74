/*
 * Keeps a list of relationships. Visited returns true when a relationship is listed or a listed
 * one reports it as its inverse, and false for null.
 */
using System.Collections.Generic;
using System.Linq;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Visitors
{
	public abstract class TypeVisitorBase
	{
		protected List<ITargetRelationship> _visited  = new List<ITargetRelationship>();

		public virtual bool Visited(ITargetRelationship relationship)
		{
			if (relationship == null) return false;
			return _visited.Contains(relationship) ||
			       _visited.Any(r => r.IsInverse(relationship));
		}
	}
}
