/*
 * Holds one target type's mapping: its sources keyed by name, each with field assignments and an
 * optional join to another source, plus the type's relationships, permission flags and inheritance
 * lists. The query helpers flatten assignments across all sources or pick them by field, by join
 * parent or by create order. Merge copies in the parent map's sources and relationships that this
 * map lacks. ParseXElement and GetXElementRepresentation read and write the map element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Record;
using Mivenor.Relational.State;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// Maps a target type onto its sources, with its relationships. The map file format is described in
    /// Index/XmlBindingMapLoader.cs.
    /// </summary>
    [Serializable]
    public class BindingMap : IBindingMap, ILinqToXml
    {
        public bool CanDelete { get; set; }
        public bool CanInsert { get; set; }
        public bool CanSelect { get; set; }
        public bool CanUpdate { get; set; }
        public IDiscriminate Discriminator { get; set; }
        public IList<Type> Inherits { get; set; }
        public IList<Type> InheritedBy { get; set; }
        public string RepositoryName { get; set; }
        public string TargetName { get; set; }
        public Type TargetType { get; set; }
        public List<ITargetRelationship> Relationships { get; set; }
        public Dictionary<string, ISourceMap> Sources { get; set; }

        public BindingMap()
        {
            // All four permissions start true, which matches ReadFlag's default when a flag
            // attribute is absent.
            CanDelete = CanInsert = CanSelect = CanUpdate = true;
            Inherits = new List<Type>();
            InheritedBy = new List<Type>();
            Relationships = new List<ITargetRelationship>();
            // Every collection starts empty, so a new map can take sources and relationships
            // without null checks.
            Sources = new Dictionary<string, ISourceMap>();
        }

        /// <summary>
        /// Adds the assignment to the source named by its source entity.
        /// </summary>
        public void AddAssignment(IAssignment assignment)
        {
            // The source is found by the assignment's source entity; the dictionary indexer throws
            // KeyNotFoundException when no source of that name was added, so AddSource must come
            // first.
            Sources[assignment.Source.Entity].Assignments.Add(assignment);
        }

        public void AddSource(ISourceMap map)
        {
            // Assigning through the indexer replaces any source already stored under the same name
            // instead of throwing.
            Sources[map.SourceName] = map;
        }

        public IEnumerable<IAssignment> GetAssignments()
        {
            // Order follows the dictionary's enumeration of sources, then each source's own
            // assignment order.
            return Sources.Values.SelectMany(s => s.Assignments);
        }

        public IEnumerable<IAssignment> GetAssignmentsByPredicate(Func<IAssignment, bool> predicate)
        {
            return GetAssignments().Where(predicate);
        }

        public IAssignment GetAssignmentBySourceField(string source, string field)
        {
            // Throws KeyNotFoundException for an unknown source. Returns null when no assignment
            // has that field, and the first match when several do.
            return Sources[source].Assignments.FirstOrDefault(a => a.Source.Field == field);
        }

        public IAssignment GetAssignmentByTargetField(string source, string field)
        {
            // Same lookup rules as GetAssignmentBySourceField, but matched on the target field.
            return Sources[source].Assignments.FirstOrDefault(a => a.Target.Field == field);
        }

        public IEnumerable<IAssignment> GetAssignmentsByTargetField(string field)
        {
            return GetAssignments().Where(a => a.Target.Field == field);
        }

        /// <summary>
        /// Sources joined to another source.
        /// </summary>
        public IEnumerable<ISourceMap> GetChildSources()
        {
            // A source counts as a child when it has any join, whatever it is joined to.
            return Sources.Values.Where(s => s.Join != null);
        }

        public IEnumerable<ISourceMap> GetChildSources(string parentSourceName)
        {
            // Returns only direct children; a source joined to a child of the named parent is left
            // out.
            return GetChildSources().Where(s => s.Join.Subject == parentSourceName);
        }

        public IEnumerable<Type> GetChildTypes()
        {
            return Relationships.Select(r => r.RelativeType);
        }

        public T GetRelationshipForType<T>(Type relatedType) where T : ITargetRelationship
        {
            // Returns the first relationship of type T to the related type, or T's default when
            // there is none.
            return Relationships.OfType<T>().FirstOrDefault(r => r.RelativeType == relatedType);
        }

        public string GetRootName()
        {
            // GetRoot returns null when every source has a join, and then this throws
            // NullReferenceException.
            return GetRoot().SourceName;
        }

        /// <summary>
        /// The source joined to no other.
        /// </summary>
        public ISourceMap GetRoot()
        {
            // If several sources lack a join, the first in the dictionary's enumeration is chosen;
            // with none, null.
            return Sources.Values.FirstOrDefault(s => s.Join == null);
        }

        public IEnumerable<IAssignment> GetSuppliedAssignments(IRecord sourceRecord)
        {
            // ToList evaluates at once, so the result reflects the record as it was at the time of
            // the call.
            return GetAssignments().Where(a => sourceRecord.HasFieldForAssignment(a.Source)).ToList();
        }

        public IEnumerable<ISourceMap> GetSourceMapsInCreateOrder(bool reverse)
        {
            // OrderBy is stable, so sources with equal CreateOrder keep their dictionary order;
            // e.g. orders 0,1,2 come back as 2,1,0 when reverse is set.
            return reverse ? Sources.Values.OrderByDescending(s => s.CreateOrder) : Sources.Values.OrderBy(s => s.CreateOrder);
        }

        public void MarkPersistedSources(IPersistenceState state)
        {
            // Marks every source of this map by name, whether or not anything was written to it.
            foreach (var source in Sources.Keys) state.MarkSourcePersisted(source);
        }

        public void MarkTargetKeys(IPersistenceState state)
        {
            // Marks the target field of each assignment flagged as a target primary key, across
            // all sources.
            foreach (var assignment in GetAssignmentsByPredicate(a => a.Target.PrimaryKey)) state.MarkKey(assignment.Target.Field);
        }

        /// <summary>
        /// Takes the parent's sources and relationships that this map does not have itself.
        /// </summary>
        public void Merge(IBindingMap parentMap)
        {
            // A source already present by name keeps this map's version, and the parent's source
            // of that name is skipped.
            foreach (var source in parentMap.Sources.Values.Where(s => !Sources.ContainsKey(s.SourceName))) AddSource(source);
            // Relationships match on RelativeProperty, so this map's relationship wins over the
            // parent's on the same property. The check runs as each item is added, so of two
            // parent relationships on one property only the first is taken.
            Relationships.AddRange(parentMap.Relationships.Where(p => !Relationships.Any(r => r.RelativeProperty == p.RelativeProperty)));
            // Recording the parent type only once means merging the same parent twice leaves no
            // duplicate in Inherits.
            if (!Inherits.Contains(parentMap.TargetType)) Inherits.Add(parentMap.TargetType);
        }

        #region ILinqToXml Members

        public XElement GetXElementRepresentation()
        {
            // Sources are written in CreateOrder. RepositoryName must be non-null because
            // XAttribute rejects null values. ParseXElement rebuilds TargetName from targetType.
            return new XElement("map",
                new XAttribute("repository", RepositoryName), new XAttribute("targetType", TargetType.AssemblyQualifiedName),
                new XAttribute("canSelect", CanSelect), new XAttribute("canInsert", CanInsert),
                new XAttribute("canUpdate", CanUpdate), new XAttribute("canDelete", CanDelete),
                Sources.Values.OrderBy(s => s.CreateOrder).Select(s => s.GetXElementRepresentation()),
                Relationships.Select(r => r.GetXElementRepresentation()));
        }

        public object ParseXElement(XElement element)
        {
            RepositoryName = element.GetAttributeValue("repository");
            // Passing true makes an unresolvable type name throw instead of leaving TargetType
            // null.
            TargetType = Type.GetType(element.GetAttributeValue("targetType"), true);
            // TargetName must be set before the sources are parsed, because each SourceMap is
            // built with it.
            TargetName = TargetType.Name;
            CanSelect = ReadFlag(element, "canSelect");
            CanInsert = ReadFlag(element, "canInsert");
            CanUpdate = ReadFlag(element, "canUpdate");
            CanDelete = ReadFlag(element, "canDelete");
            // Each source goes through AddSource, so a later source element with a repeated name
            // replaces the earlier one.
            foreach (var source in element.Elements("source")) AddSource((ISourceMap)new SourceMap(TargetName).ParseXElement(source));
            // SubjectType is set before parsing. All oneToMany relationships are listed before all
            // manyToMany ones, whatever their order in the document.
            Relationships.AddRange(element.Elements("oneToMany").Select(r => (ITargetRelationship)new OneToManyRelationship { SubjectType = TargetType }.ParseXElement(r)));
            Relationships.AddRange(element.Elements("manyToMany").Select(r => (ITargetRelationship)new ManyToManyRelationship { SubjectType = TargetType }.ParseXElement(r)));
            return this;
        }

        /// <summary>
        /// A permission flag; absent means true.
        /// </summary>
        internal static bool ReadFlag(XElement element, string name)
        {
            // A present value must be a valid Boolean string in any letter case, or bool.Parse
            // throws FormatException.
            return bool.Parse(element.GetAttributeValue(name) ?? "true");
        }

        #endregion
    }
}
