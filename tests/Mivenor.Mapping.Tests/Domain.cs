/*
 * Defines the entity classes the mapping tests load maps for, plus TagMap, a map for Tag built in
 * code for repository Shop. TagMap reads Tag from the Tags source, assigns the key column TagId to
 * Id and Name to Name, and marks the map as not updatable.
 */
using System.Collections.Generic;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Fluent;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Mapping.Tests
{
    public class Order
    {
        public int Id { get; set; }
        public int? Customer { get; set; }
        public string CustomerName { get; set; }
        public List<Line> Lines { get; set; }
        public List<Tag> Tags { get; set; }
    }

    public class Line
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
    }

    public class Tag
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The fluent map named in App.config.
    /// </summary>
    public class TagMap : IFluentMap
    {
        public IBindingMap GetMap()
        {
            // CanUpdate false is what maps.CanUpdate(typeof(Tag)) later reports. TargetName 'Tag'
            // is the name the assignment targets refer to.
            var map = new BindingMap { RepositoryName = "Shop", TargetType = typeof(Tag), TargetName = "Tag", CanUpdate = false };
            map.AddSource(new SourceMap { SourceName = "Tags", SourceType = SourceMapType.Parent });
            // The true argument marks both ends as key points, matching how the Order key is
            // expected in the index tests.
            map.AddAssignment(new MemberAssignment { Source = new AssignmentPoint(true, "Tags", "TagId"), Target = new AssignmentPoint(true, "Tag", "Id") });
            map.AddAssignment(new MemberAssignment { Source = new AssignmentPoint(false, "Tags", "Name"), Target = new AssignmentPoint(false, "Tag", "Name") });
            return map;
        }
    }
}
