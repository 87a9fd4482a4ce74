/*
 * Base classes for query nodes that carry a column list. ColumnContainer<T> keeps the columns in a
 * QueryList and builds a column of type T from a name. QualifiedTableAction adds a target table
 * and a list of qualifiers, and its constructor sets both along with the columns.
 */
using System;

namespace Mivenor.Data.Query
{
    [Serializable]
    public abstract class ColumnContainer<T> : QueryComponent, IContainColumnList<T> where T : BaseColumn<T>, new()
    {
        protected QueryList _columns = new QueryList();

        public QueryList ColumnList { get { return _columns; } }

        public static T Column(string name)
        {
            // Goes through BaseColumn<T>.Named, which makes a new T with only the name set, so
            // owner and alias start empty.
            return BaseColumn<T>.Named(name);
        }
    }

    /// <summary>
    /// A statement on one table with columns and qualifiers (update, delete).
    /// </summary>
    [Serializable]
    public abstract class QualifiedTableAction<T, C> : ColumnContainer<C>, ITableAction, IAcceptQualifiers
        where T : QualifiedTableAction<T, C>
        where C : BaseColumn<C>, new()
    {
        protected Table _table;
        protected QueryList _qualifiers = new QueryList();

        public Table Table { get { return _table; } }

        public QueryList Qualifiers { get { return _qualifiers; } }

        protected QualifiedTableAction(Table table, QueryList columnList, params IQueryQualifier[] qualifiers)
        {
            _table = table;
            // A null column list becomes an empty one, so ColumnList is not null right after this
            // constructor.
            _columns = columnList ?? new QueryList();
            // A null array, as when null is passed for the params argument, adds no qualifiers.
            if (qualifiers != null) _qualifiers.AddRange(qualifiers);
        }
    }
}
