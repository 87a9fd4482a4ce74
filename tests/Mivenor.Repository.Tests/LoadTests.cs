/*
 * Exercises DatabaseRepository against the Library database. It covers loading single objects and
 * collections by id, key list, criteria or domain criterion; ordering, paging and column
 * restriction; and following one-to-many and many-to-many relationships through child
 * instructions, eager loading and GetRelative(s). Expected values come from the fixture's seed
 * rows, so ids follow insert order. A last test checks that each Shape row becomes a Circle or a
 * Square by its Kind.
 */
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
        /// <summary>
        /// Each test instance builds its own repository over the Library connection when it is
        /// constructed. An unknown name fails at that point, as the Missing case shows.
        /// </summary>
        readonly DatabaseRepository _repository = new DatabaseRepository("Library");

        /// <summary>
        /// The owner is the table name Authors rather than the type name, because column criteria
        /// are written in SQL terms.
        /// </summary>
        static CriteriaClause NameIs(string name)
        {
            return Criterion.Column("Name", "Authors").EqualTo((Literal)name).ToClause();
        }

        static string[] Names(IEnumerable<Author> authors)
        {
            return authors.Select(a => a.Name).ToArray();
        }

        [Fact]
        public void OpensTheNamedConnectionAndRefusesAnUnknownName()
        {
            Assert.Equal("Library", _repository.RepositoryName);
            Assert.Throws<DataInterfaceException>(() => new DatabaseRepository("Missing"));
        }

        [Fact]
        public void GetInstanceFindsByIdByKeyListAndByInstruction()
        {
            var ann = _repository.GetInstance<Author>(1);
            Assert.Equal("Ann", ann.Name);
            // A loaded object must count as persisted, so IsNew is false, and must carry no
            // recorded change.
            Assert.False(ann.InstanceState.IsNew || ann.InstanceState.IsDirty);
            Assert.Equal("Bob", _repository.GetInstance<Author>(new[] { "Id" }, new object[] { 2 }).Name);
            Assert.Equal(3, _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Cid"))).Id);
        }

        [Fact]
        public void GetInstanceGivesANewObjectOnNoMatchAndNeedsAKeyForTheIdForm()
        {
            // No author has id 99, yet an empty Author comes back instead of null. AuthorTag's map
            // flags no primary key, so the id form has no key to match and raises.
            var none = _repository.GetInstance<Author>(99);
            Assert.Equal(0, none.Id);
            Assert.Null(none.Name);
            Assert.Throws<RepositoryException>(() => _repository.GetInstance<AuthorTag>(1));
        }

        [Fact]
        public void GetCollectionFiltersByCriteriaAndByDomainCriterion()
        {
            Assert.Equal(new[] { "Bob" }, Names(_repository.GetCollection(new LoadInstruction<Author>().Where(NameIs("Bob")))));
            Assert.Equal(new[] { "Ann" }, Names(_repository.GetCollection(new LoadInstruction<Author>()
                .Where(d => d.Property(a => a.Name).EqualTo((Literal)"Ann").ToClause()))));
        }

        [Fact]
        public void GetCollectionOrdersAndPagesReturningEachObjectOnce()
        {
            var byName = Order.By().Descending("Name", "Authors");
            Assert.Equal(new[] { "Cid", "Bob", "Ann" }, Names(_repository.GetCollection(new LoadInstruction<Author>().OrderBy(byName))));
            // Sorted descending as Cid, Bob, Ann, page 2 with one row per page gives the second
            // row, Bob.
            Assert.Equal(new[] { "Bob" }, Names(_repository.GetCollection(new LoadInstruction<Author>().OrderBy(byName).Page(2).PageBy(1))));
        }

        [Fact]
        public void LoadOnlyRestrictsTheColumnsUntilLoadAllProperties()
        {
            var only = _repository.GetCollection(new LoadInstruction<Book>().LoadOnly("Title"));
            // LoadOnly leaves AuthorId at its default of 0 while Title is filled. Adding
            // LoadAllProperties lifts the restriction.
            Assert.True(only.All(b => b.AuthorId == 0 && b.Title != null));
            var all = _repository.GetCollection(new LoadInstruction<Book>().LoadOnly("Title").LoadAllProperties());
            Assert.True(all.All(b => b.AuthorId != 0));
        }

        [Fact]
        public void ChildInstructionsBindOnlyTheRelativesAskedFor()
        {
            var ann = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).ChildInstruction<Book>(c => c));
            Assert.Equal(new[] { "A1", "A2" }, ann.Books.Select(b => b.Title).OrderBy(t => t));
            Assert.Null(ann.Tags);
            var none = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann"))
                .ChildInstruction<Book>(c => c.Where(Criterion.Column("Title", "Books").EqualTo((Literal)"none").ToClause())));
            // A child instruction that matches no rows may leave the list null or empty, and both
            // are accepted.
            Assert.True(none.Books == null || none.Books.Count == 0);
            // The only drawing, id 1, owns both seeded shapes.
            Assert.Equal(2, _repository.GetInstance(new LoadInstruction<Drawing>().ChildInstruction<Shape>(c => c)).Shapes.Count);
        }

        [Fact]
        public void ChildInstructionsGoOnPastAManyToManyRelative()
        {
            var x = _repository.GetInstance(new LoadInstruction<Tag>().Where(Criterion.Column("Label", "Tags").EqualTo((Literal)"x").ToClause())
                .ChildInstruction<Author>(a => a.ChildInstruction<Book>(b => b.ChildInstruction<Review>(r => r))));
            // Tag x links to Ann and Bob, whose books are A1, A2 and B1. Each book has exactly one
            // review, with 5, 3 and 4 stars.
            var books = x.Authors.SelectMany(a => a.Books);
            Assert.Equal(new[] { "A1", "A2", "B1" }, books.Select(b => b.Title).OrderBy(t => t));
            Assert.Equal(new[] { 3, 4, 5 }, books.Select(b => b.Reviews.Single().Stars).OrderBy(s => s));
        }

        [Fact]
        public void EagerLoadBindsEveryRelativeAndLimitRecursionStopsIt()
        {
            var ann = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).EagerLoad());
            Assert.Equal(new[] { "x", "y" }, ann.Tags.Select(t => t.Label).OrderBy(l => l));
            Assert.Equal(new[] { 3, 5 }, ann.Books.Select(b => b.Reviews.Single().Stars).OrderBy(s => s));
            // LimitRecursion(1) stops after one level: Ann's two books load, but their reviews
            // stay null.
            var shallow = _repository.GetInstance(new LoadInstruction<Author>().Where(NameIs("Ann")).EagerLoad().LimitRecursion(1));
            Assert.Equal(2, shallow.Books.Count);
            Assert.True(shallow.Books.All(b => b.Reviews == null));
        }

        [Fact]
        public void ConstrainByChildrenKeepsTheParentsWithMatchingChildren()
        {
            // Only authors with a book titled B1 are kept, which is Bob alone. The tag case goes
            // through AuthorTags, where only Ann has tag y.
            var authors = _repository.GetCollection(new LoadInstruction<Author>().ConstrainByChildren(true)
                .ChildInstruction<Book>(c => c.Where(Criterion.Column("Title", "Books").EqualTo((Literal)"B1").ToClause())));
            Assert.Equal(new[] { "Bob" }, Names(authors));
            var tagged = _repository.GetCollection(new LoadInstruction<Author>().ConstrainByChildren(true)
                .ChildInstruction<Tag>(c => c.Where(Criterion.Column("Label", "Tags").EqualTo((Literal)"y").ToClause())));
            Assert.Equal(new[] { "Ann" }, Names(tagged));
        }

        [Fact]
        public void GetRelativeFollowsAOneToManyRelationshipFromEitherSide()
        {
            var ann = _repository.GetInstance<Author>(1);
            var books = _repository.GetRelatives<Book, Author>(ann);
            Assert.Equal(new[] { "A1", "A2" }, books.Select(b => b.Title).OrderBy(t => t));
            Assert.Equal("Ann", _repository.GetRelative<Author, Book>(books[0]).Name);
        }

        [Fact]
        public void GetRelativesFollowsAManyToManyRelationshipFromEitherSide()
        {
            var ann = _repository.GetInstance<Author>(1);
            var instruction = new LoadInstruction<Tag>();
            // Calling again with the same instruction gives the same count, so an instruction can
            // be reused after one load.
            var tags = _repository.GetRelatives<Tag, Author>(ann, instruction);
            Assert.IsType<StatefulList<Tag>>(tags);
            Assert.Equal(new[] { "x", "y" }, tags.Select(t => t.Label).OrderBy(l => l));
            Assert.Equal(2, _repository.GetRelatives<Tag, Author>(ann, instruction).Count);
            var x = tags.Single(t => t.Label == "x");
            Assert.Equal(new[] { "Ann", "Bob" }, Names(_repository.GetRelatives<Author, Tag>(x)).OrderBy(n => n));
        }

        [Fact]
        public void GetRelativesWithoutARelationshipRaises()
        {
            // The maps relate Author to Book and Tag but not to Shape, so the call raises rather
            // than returning an empty list.
            Assert.Throws<RepositoryException>(() => _repository.GetRelatives<Shape, Author>(new Author { Id = 1 }));
        }

        [Fact]
        public void ADiscriminatorPicksTheTypeOfEachRow()
        {
            // Ordering by ShapeId puts the Kind C row first and the Kind S row second, which
            // ShapeMap's discriminator turns into a Circle and a Square.
            var shapes = _repository.GetCollection(new LoadInstruction<Shape>().OrderBy(Order.By().Ascending("ShapeId", "Shapes")));
            Assert.IsType<Circle>(shapes[0]);
            Assert.IsType<Square>(shapes[1]);
            var drawn = _repository.GetInstance(new LoadInstruction<Drawing>().ChildInstruction<Shape>(c => c)).Shapes;
            Assert.IsType<Circle>(drawn.First(s => s.Kind == "C"));
        }
    }
}
