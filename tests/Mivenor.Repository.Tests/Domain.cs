using System.Collections.Generic;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Fluent;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.State;

namespace Mivenor.Repository.Tests
{
    /// <summary>
    /// Loaded state of a tracked object: new until a source is marked, dirty after a change.
    /// </summary>
    public class ObjectState : IPersistenceState
    {
        public List<string> Sources = new List<string>();
        public List<string> Keys = new List<string>();
        public bool IsNew { get { return Sources.Count == 0; } }
        public bool IsDirty { get; set; }
        public void ClearDirtyState() { IsDirty = false; }
        public void MarkSourcePersisted(string sourceName) { Sources.Add(sourceName); }
        public void MarkKey(string field) { Keys.Add(field); }
    }

    /// <summary>
    /// Parent: books (one-to-many, declared here) and tags (many-to-many through AuthorTags).
    /// </summary>
    public class Author : ITrackState
    {
        private string _name;
        private readonly ObjectState _state = new ObjectState();
        public bool Deserializing { get; set; }
        public IPersistenceState InstanceState { get { return _state; } }

        public int Id { get; set; }
        public string Name { get { return _name; } set { _name = value; _state.IsDirty |= !Deserializing; } }
        /// <summary>
        /// Compared by updates when the repository enforces concurrency.
        /// </summary>
        public System.DateTime? Modified { get; set; }
        public IList<Book> Books { get; set; }
        public IList<Tag> Tags { get; set; }
    }

    public class Book
    {
        public int Id { get; set; }
        public int AuthorId { get; set; }
        public string Title { get; set; }
        public IList<Review> Reviews { get; set; }
    }

    public class Review
    {
        public int Id { get; set; }
        public int BookId { get; set; }
        public int Stars { get; set; }
    }

    /// <summary>
    /// Its key property is not named like Author's, so many-to-many pairs cannot be mixed up.
    /// </summary>
    public class Tag
    {
        public int TagId { get; set; }
        public string Label { get; set; }
        public IList<Author> Authors { get; set; }
        public IList<Shape> Shapes { get; set; }
    }

    /// <summary>
    /// A link row; its map flags no primary key.
    /// </summary>
    public class AuthorTag
    {
        public int AuthorId { get; set; }
        public int TagId { get; set; }
    }

    /// <summary>
    /// Shapes of a drawing, discriminated by Kind; a shape also links to tags.
    /// </summary>
    public class Shape
    {
        public int Id { get; set; }
        public string Kind { get; set; }
        public int DrawingId { get; set; }
        public IList<Tag> Tags { get; set; }
    }

    public class Drawing
    {
        public int Id { get; set; }
        public IList<Shape> Shapes { get; set; }
    }

    public class Circle : Shape { }

    public class Square : Shape { }

    /// <summary>
    /// Shape's map file plus a discriminator on the Kind column.
    /// </summary>
    public class ShapeMap : IFluentMap
    {
        public IBindingMap GetMap()
        {
            var map = new XmlBindingMapLoader(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Shape.map.xml"), typeof(BindingMap)).GetMap();
            map.Discriminator = new PredicateDiscriminator()
                .RegisterType<Circle>(r => (string)r["Shapes.Kind"] == "C")
                .RegisterType<Square>(r => (string)r["Shapes.Kind"] == "S");
            return map;
        }
    }
}
