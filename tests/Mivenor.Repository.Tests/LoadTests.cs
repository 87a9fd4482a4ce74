using System.Collections.Generic;
using System.Linq;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Repository;
using Xunit;

namespace Mivenor.Repository.Tests
{
    [Collection("Library")]
    public class LoadTests : IClassFixture<LibraryDatabase>
    {
        readonly DatabaseRepository _repository = new DatabaseRepository("Library");

        static CriteriaClause NameIs(string name)
        {
            return Criterion.Column("Name", "Authors").EqualTo((Literal)name).ToClause();
        }

        static string[] Names(IEnumerable<Author> authors)
        {
            return authors.Select(a => a.Name).ToArray();
        }

        [Fact]
        public void Opens_the_named_connection_and_refuses_an_unknown_name()
        {
            Assert.Equal("Library", _repository.RepositoryName);
            Assert.Throws<DataInterfaceException>(() => new DatabaseRepository("Missing"));
        }

        [Fact]
        public void GetInstance_finds_by_id_by_key_list_and_by_instruction()
        {
            var ann = _repository.GetInstance<Author>(1);
            Assert.Equal("Ann", ann.Name);
            Assert.False(ann.InstanceState.IsNew || ann.InstanceState.IsDirty);
            Assert.Equal("Bob", _repository.GetInstance<Author>(new[] { "Id" }, new object[] { 2 }).Name);
            Assert.Equal(3, _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Cid"))).Id);
        }

        [Fact]
        public void GetInstance_gives_a_new_object_on_no_match_and_needs_a_key_for_the_id_form()
        {
            var none = _repository.GetInstance<Author>(99);
            Assert.Equal(0, none.Id);
            Assert.Null(none.Name);
            Assert.Throws<RepositoryException>(() => _repository.GetInstance<AuthorTag>(1));
        }

        [Fact]
        public void GetCollection_filters_by_criteria_and_by_domain_criterion()
        {
            Assert.Equal(new[] { "Bob" }, Names(_repository.GetCollection(new LoadInstruction<Author>().Where(NameIs("Bob")))));
            Assert.Equal(new[] { "Ann" }, Names(_repository.GetCollection(new LoadInstruction<Author>()
                .Where(d => d.Property(a => a.Name).EqualTo((Literal)"Ann").ToClause()))));
        }

        [Fact]
        public void GetCollection_orders_and_pages_returning_each_object_once()
        {
            var byName = Order.By().Descending("Name", "Authors");
            Assert.Equal(new[] { "Cid", "Bob", "Ann" }, Names(_repository.GetCollection(new LoadInstruction<Author>().OrderBy(byName))));
            Assert.Equal(new[] { "Bob" }, Names(_repository.GetCollection(new LoadInstruction<Author>().OrderBy(byName).Page(2).PageBy(1))));
        }

        [Fact]
        public void LoadOnly_restricts_the_columns_until_LoadAllProperties()
        {
            var only = _repository.GetCollection(new LoadInstruction<Book>().LoadOnly("Title"));
            Assert.True(only.All(b => b.AuthorId == 0 && b.Title != null));
            var all = _repository.GetCollection(new LoadInstruction<Book>().LoadOnly("Title").LoadAllProperties());
            Assert.True(all.All(b => b.AuthorId != 0));
        }

        [Fact]
        public void Child_instructions_bind_only_the_relatives_asked_for()
        {
            var ann = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).ChildInstruction<Book>(c => c));
            Assert.Equal(new[] { "A1", "A2" }, ann.Books.Select(b => b.Title).OrderBy(t => t));
            Assert.Null(ann.Tags);
            var none = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann"))
                .ChildInstruction<Book>(c => c.Where(Criterion.Column("Title", "Books").EqualTo((Literal)"none").ToClause())));
            Assert.True(none.Books == null || none.Books.Count == 0);
        }

        [Fact]
        public void EagerLoad_binds_every_relative_and_LimitRecursion_stops_it()
        {
            var ann = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).EagerLoad());
            Assert.Equal(new[] { "x", "y" }, ann.Tags.Select(t => t.Label).OrderBy(l => l));
            Assert.Equal(new[] { 3, 5 }, ann.Books.Select(b => b.Reviews.Single().Stars).OrderBy(s => s));
            var shallow = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).EagerLoad().LimitRecursion(1));
            Assert.Equal(2, shallow.Books.Count);
            Assert.True(shallow.Books.All(b => b.Reviews == null));
        }

        [Fact]
        public void ConstrainByChildren_keeps_the_parents_with_matching_children()
        {
            var authors = _repository.GetCollection(new LoadInstruction<Author>().ConstrainByChildren(true)
                .ChildInstruction<Book>(c => c.Where(Criterion.Column("Title", "Books").EqualTo((Literal)"B1").ToClause())));
            Assert.Equal(new[] { "Bob" }, Names(authors));
        }

        [Fact]
        public void GetRelative_follows_a_one_to_many_relationship_from_either_side()
        {
            var ann = _repository.GetInstance<Author>(1);
            var books = _repository.GetRelatives<Book, Author>(ann);
            Assert.Equal(new[] { "A1", "A2" }, books.Select(b => b.Title).OrderBy(t => t));
            Assert.Equal("Ann", _repository.GetRelative<Author, Book>(books[0]).Name);
        }

        [Fact]
        public void GetRelatives_follows_a_many_to_many_relationship_from_either_side()
        {
            var ann = _repository.GetInstance<Author>(1);
            var instruction = new LoadInstruction<Tag>();
            var tags = _repository.GetRelatives<Tag, Author>(ann, instruction);
            Assert.IsType<StatefulList<Tag>>(tags);
            Assert.Equal(new[] { "x", "y" }, tags.Select(t => t.Label).OrderBy(l => l));
            Assert.Equal(2, _repository.GetRelatives<Tag, Author>(ann, instruction).Count);
            var x = tags.Single(t => t.Label == "x");
            Assert.Equal(new[] { "Ann", "Bob" }, Names(_repository.GetRelatives<Author, Tag>(x)).OrderBy(n => n));
        }

        [Fact]
        public void GetRelatives_without_a_relationship_raises()
        {
            Assert.Throws<RepositoryException>(() => _repository.GetRelatives<Shape, Author>(new Author { Id = 1 }));
        }

        [Fact]
        public void A_discriminator_picks_the_type_of_each_row()
        {
            var shapes = _repository.GetCollection(new LoadInstruction<Shape>().OrderBy(Order.By().Ascending("ShapeId", "Shapes")));
            Assert.IsType<Circle>(shapes[0]);
            Assert.IsType<Square>(shapes[1]);
        }
    }
}
