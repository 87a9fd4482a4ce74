/*
 * Wraps search criteria as a where qualifier and converts it to and from a where element whose
 * only child is the criteria.
 */
using System.Xml.Linq;
using Mivenor.Xml;
using System.Diagnostics;
using System.Linq;

namespace Mivenor.Data.Query
{
    public class Where : QueryComponent, IQueryQualifier
    {
        #region Public Members
        public SearchCriteria SearchCriteria { get { return _criteria; } }

        #region XElement
        public override XElement GetXElementRepresentation()
        {
            return new XElement("where", _criteria.GetXElementRepresentation());
        }

        /// <summary>
        /// Initializes an object of type Where from a supplied XML representation.
        /// </summary>
        /// <param name="element">XML element</param>
        /// <returns></returns>
        public override object ParseXElement(XElement element)
        {
            // Parses the first child element as criteria, and First throws if the where element
            // has no children.
            _criteria = (SearchCriteria)(new SearchCriteria()).ParseXElement(element.Elements().First());
            return this;
        }

        #endregion

        #endregion

        #region Constructors
        internal Where() {}
        internal Where(SearchCriteria criteria)
        {
            // Debug.Assert checks only in debug builds. In other builds a null passes through and
            // replaces the default criteria.
            Debug.Assert(criteria != null);
            _criteria = criteria;
        }
        #endregion


        #region Public Static Members
        public static Where Criteria(SearchCriteria criteria)
        {
            return new Where(criteria);
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Starts as an empty SearchCriteria, so _criteria is non-null before any parsing or
        /// assignment.
        /// </summary>
        protected SearchCriteria _criteria = new SearchCriteria();
        #endregion
    }
}
