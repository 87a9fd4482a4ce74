/*
 * Builds a fluent description of how to load objects of type T: which properties, filter criteria,
 * ordering, paging, extra table joins, recursion depth and nested child instructions for related
 * types. Each builder method sets one field and returns the same instance so calls can be chained,
 * while the public properties expose those same fields to whatever performs the load. Child
 * instructions form a tree that GetInstructionForType searches to find the settings for a given
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Mivenor.Data.Query;

namespace Mivenor.Relational.Repository
{
    public class LoadInstruction<T> : ILoadInstruction
    {

        /// <summary>
        /// Property names to load; only meaningful once LoadOnly has switched complete loading off.
        /// </summary>
        private List<string> _properties = new List<string>();
        private List<ILoadInstruction> _instructions = new List<ILoadInstruction>();
        private System.Type _loadType;
        /// <summary>
        /// Starts true, so a fresh instruction loads every property until LoadOnly is called.
        /// </summary>
        private bool _completeLoad = true;
        private SearchCriteria _criteria = new SearchCriteria();
        private bool _eagerLoad = false;
        private Dictionary<string, Table> _joins = new Dictionary<string, Table>();
        private bool _limitByChildren = false;
        private int _recursionLevels = 0;
        private Order _orderClause = new Order();
        private int _pageIndex = 0;
        private int _pageSize = 0;
        private int _totalRecords = 0;

        public Dictionary<string, Table> AdditionalJoins { get { return _joins; } set { _joins = value; } }
        public SearchCriteria Criteria { get { return _criteria; } set { _criteria = value; } }
        public bool CompleteLoad { get { return _completeLoad; } set { _completeLoad = value; } }
        public List<ILoadInstruction> Instructions { get { return _instructions; } set { _instructions = value; } }
        public bool LimitByChildren { get { return _limitByChildren; } set { _limitByChildren = value; } }

        /// <summary>
        /// Backed by _eagerLoad, the same flag that EagerLoad sets.
        /// </summary>
        public bool RecursiveLoad { get { return _eagerLoad; } set { _eagerLoad = value; } }

        public int RecursionLevels { get { return _recursionLevels; } set { _recursionLevels = value; } }
        public int PageIndex { get { return _pageIndex; } set { _pageIndex = value; } }
        public int PageSize { get { return _pageSize; } set { _pageSize = value; } }
        public List<string> Properties { get { return _properties; } set { _properties = value; } }
        public Order OrderClause { get { return _orderClause; } set { _orderClause = value; } }
        public Type LoadType { get { return _loadType; } set { _loadType = value; } }

        public LoadInstruction()
        {
            // GetInstructionForType matches a requested type against this value, so each node
            // answers for its own T.
            _loadType = typeof(T);
        }

        public LoadInstruction<T> ChildInstructions(params ILoadInstruction[] children)
        {
            // Replaces any children already present, including ones added by ChildInstruction, so
            // call this before ChildInstruction if both are used.
            _instructions = new List<ILoadInstruction>(children);
            return this;
        }

        public LoadInstruction<T> ChildInstruction<C>(Func<LoadInstruction<C>, ILoadInstruction> childInstruction)
        {
            // Covers the case where the Instructions setter has assigned null.
            if (_instructions == null) _instructions = new List<ILoadInstruction>();
            // The delegate receives a fresh LoadInstruction<C> to configure and returns what gets
            // stored, e.g. c => c.LoadOnly("Name") adds a child that loads only Name.
            _instructions.Add(childInstruction(LoadInstruction<C>.New()));
            return this;
        }

        public LoadInstruction<T> ConstrainByChildren(bool constrain)
        {
            _limitByChildren = constrain;
            return this;
        }

        public LoadInstruction<T> EagerLoad()
        {
            _eagerLoad = true;
            return this;
        }

        public LoadInstruction<T> JoinTable(string table, Table joinSpecification)
        {
            // A second join for the same table name replaces the first.
            _joins[table] = joinSpecification;
            return this;
        }

        public LoadInstruction<T> LimitRecursion(int levels)
        {
            _recursionLevels = levels;
            return this;
        }


        public LoadInstruction<T> LoadAllProperties()
        {
            // Only resets the flag; any list set earlier by LoadOnly is left in place.
            _completeLoad = true;
            return this;
        }

        public LoadInstruction<T> LoadOnly(params string[] properties)
        {
            _completeLoad = false;
            // The names replace any earlier list rather than being added to it.
            _properties = new List<string>(properties);
            return this;
        }

        public LoadInstruction<T> OrderBy(Order order)
        {
            _orderClause = order;
            return this;
        }

        public LoadInstruction<T> Page(int pageIndex)
        {
            // No range check; the value is stored as given.
            _pageIndex = pageIndex;
            return this;
        }

        public LoadInstruction<T> PageBy(int recordsPerPage)
        {
            _pageSize = recordsPerPage;
            return this;
        }

        public LoadInstruction<T> StoreRecordTotal(ref int totalRecord)
        {
            return this;
        }

        public LoadInstruction<T> Where(SearchCriteria criteria)
        {
            _criteria = criteria;
            return this;
        }

        public LoadInstruction<T> Where(Func<DomainCriterion<T>, SearchCriteria> criteria)
        {
            // The delegate builds criteria from a new DomainCriterion<T>, so lambdas can refer to
            // T's members.
            _criteria = criteria(new DomainCriterion<T>());
            return this;
        }

        public ILoadInstruction GetDefaultInstruction(Type target)
        {
            // Ignores this instance's settings and builds a LoadInstruction for the target type by
            // reflection, which gets the constructor's defaults.
            Type t = typeof(LoadInstruction<>);
            Type made = t.MakeGenericType(new Type[] { target } );
            return (ILoadInstruction)Activator.CreateInstance(made);
        }

        //Retrieve child instruction for a given type
        public ILoadInstruction GetInstructionForType<C>()
        {
            return GetInstructionForType(typeof(C));
        }

        public ILoadInstruction GetInstructionForType(Type target)
        {
            // Depth-first: this node is checked first, then each child in order; the LINQ chain is
            // lazy, so the search stops at the first non-null match and yields null when nothing
            // matches.
            if (LoadType == target) return this;
            return Instructions.Select(i => i.GetInstructionForType(target))
                               .Where(i => i != null)
                               .FirstOrDefault();
        }

        public static LoadInstruction<T> New()
        {
            return new LoadInstruction<T>();
        }
    }
}
