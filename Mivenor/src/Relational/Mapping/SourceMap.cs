/*
 * Describes one table of a binding map: its name and type, its create order, which operations are
 * allowed, an optional join and the field assignments it supplies. It round-trips through a
 * "source" XML element. When parsed, each assignment is built with this source's name as its
 * source entity and the constructor's target name as its target entity.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// One table of a binding map with the assignments it supplies.
    /// </summary>
    [Serializable]
    public class SourceMap : ISourceMap
    {
        private readonly string _targetName = "";

        public List<IAssignment> Assignments { get; set; }
        public bool CanDelete { get; set; }
        public bool CanInsert { get; set; }
        public bool CanSelect { get; set; }
        public bool CanUpdate { get; set; }
        public int CreateOrder { get; set; }
        public IJoin Join { get; set; }
        public string SourceName { get; set; }
        public SourceMapType SourceType { get; set; }
        public bool TargetRequiresConstructor { get; set; }

        public SourceMap()
        {
            // All four operations are allowed on a new map. ParseXElement overwrites each of them
            // from the XML.
            CanDelete = CanInsert = CanSelect = CanUpdate = true;
            Assignments = new List<IAssignment>();
        }

        /// <summary>
        /// targetName becomes the target entity of the assignments parsed from XML.
        /// </summary>
        public SourceMap(string targetName) : this()
        {
            _targetName = targetName;
        }

        #region ILinqToXml Members

        public XElement GetXElementRepresentation()
        {
            // A null Join becomes null content, which XElement skips, so no join element is
            // written when there is none.
            return new XElement("source",
                new XAttribute("name", SourceName), new XAttribute("sourceType", SourceType), new XAttribute("createOrder", CreateOrder),
                new XAttribute("canSelect", CanSelect), new XAttribute("canInsert", CanInsert),
                new XAttribute("canUpdate", CanUpdate), new XAttribute("canDelete", CanDelete),
                new XAttribute("targetRequiresConstructor", TargetRequiresConstructor),
                Join == null ? null : Join.GetXElementRepresentation(),
                Assignments.Select(a => a.GetXElementRepresentation()));
        }

        public object ParseXElement(XElement element)
        {
            SourceName = element.GetAttributeValue("name");
            // A missing sourceType falls back to "Undefined". Enum.Parse throws on a name that is
            // not a member of SourceMapType.
            SourceType = (SourceMapType)Enum.Parse(typeof(SourceMapType), element.GetAttributeValue("sourceType") ?? "Undefined");
            // A missing createOrder reads as 0, and a non-numeric value makes int.Parse throw. The
            // same applies to targetRequiresConstructor two lines below, which defaults to
            // "false".
            CreateOrder = int.Parse(element.GetAttributeValue("createOrder") ?? "0");
            CanSelect = BindingMap.ReadFlag(element, "canSelect");
            CanInsert = BindingMap.ReadFlag(element, "canInsert");
            CanUpdate = BindingMap.ReadFlag(element, "canUpdate");
            CanDelete = BindingMap.ReadFlag(element, "canDelete");
            TargetRequiresConstructor = bool.Parse(element.GetAttributeValue("targetRequiresConstructor") ?? "false");
            var join = element.Element("join");
            // Any join element is always read as a LeftJoin.
            Join = join == null ? null : (IJoin)new LeftJoin().ParseXElement(join);
            Assignments.AddRange(element.Elements("assignment").Select(a => (IAssignment)new MemberAssignment(SourceName, _targetName).ParseXElement(a)));
            return this;
        }

        #endregion
    }
}
