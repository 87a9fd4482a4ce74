/*
 * Tests the saving side of DatabaseRepository against the shared "Library" database: inserting
 * object graphs, updating, recursive deletes, many-to-many link rows, deferred transactions and
 * optimistic concurrency. Each test acts through the repository and then checks the rows with raw
 * SQL through the Value and Count helpers, which open their own connection. What the repository
 * reports is never taken on trust. Several tests depend on seeded rows, such as author 1 linked to
 * tags labelled "x" and "y", and author 3.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Mivenor.Data;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Repository;
using Xunit;

namespace Mivenor.Repository.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so these tests and others using
    /// "Library" never write to the database at the same time.
    /// </summary>
    [Collection("Library")]
    public class SaveTests : IClassFixture<LibraryDatabase>
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test starts with a fresh repository
        /// and no tracked objects from earlier tests.
        /// </summary>
        readonly DatabaseRepository _repository = new DatabaseRepository("Library");

        /// <summary>
        /// Opens and disposes a separate DataInterface per query, so the result reflects what was
        /// actually written rather than anything cached by the repository.
        /// </summary>
        static object Value(string sql)
        {
            using (var database = new DataInterface(ConfigurationManager.ConnectionStrings["Library"]))
                return database.GetValue(sql);
        }

        /// <summary>
        /// Takes a table plus optional WHERE clause. For example, Count("Books WHERE AuthorId = 5")
        /// runs SELECT COUNT(*) FROM Books WHERE AuthorId = 5. The result is converted to long so
        /// it compares equal to the long literals in the asserts.
        /// </summary>
        static long Count(string fromWhere)
        {
            return Convert.ToInt64(Value("SELECT COUNT(*) FROM " + fromWhere));
        }

        [Fact]
        public void PersistInsertsANewGraphAndGivesTheChildrenTheirParentsGeneratedKeys()
        {
            var book = new Book { Title = "N1", Reviews = new List<Review> { new Review { Stars = 4 } } };
            var author = new Author { Name = "New", Books = new List<Book> { book, new Book { Title = "N2" } } };
            // One Persist on the root must insert the author, both books and the review, in
            // parent-first order, so each child can take its parent's generated key.
            _repository.Persist(author);

            Assert.Equal("New", Value("SELECT Name FROM Authors WHERE AuthorId = " + author.Id));
            Assert.Equal(2L, Count("Books WHERE AuthorId = " + author.Id));
            Assert.Equal(4L, Convert.ToInt64(Value("SELECT Stars FROM Reviews WHERE BookId = " + book.Id)));
            Assert.Equal(new[] { author.Id, book.Id }, new[] { book.AuthorId, book.Reviews[0].BookId });
            // After a successful save the root must be neither new nor dirty, so a second Persist
            // would write nothing.
            Assert.False(author.InstanceState.IsNew || author.InstanceState.IsDirty);

            _repository.Persist(new AuthorTag { AuthorId = author.Id, TagId = 2 });
            Assert.Equal(1L, Count("AuthorTags WHERE AuthorId = " + author.Id));

            // Square is saved into the Shapes table, so a derived type is stored in its base
            // type's table.
            var square = new Square { Kind = "S" };
            _repository.Persist(square);
            Assert.Equal("S", Value("SELECT Kind FROM Shapes WHERE ShapeId = " + square.Id));
        }

        [Fact]
        public void PersistUpdatesAChangedLoadedObjectAndWritesNothingForAnUnchangedOne()
        {
            var cid = _repository.GetInstance<Author>(3);
            // A second repository loads the same row, so this copy stays unchanged. Persisting it
            // must write nothing, or it would put the old name back over "Cyd".
            var unchanged = new DatabaseRepository("Library").GetInstance<Author>(3);
            cid.Name = "Cyd";
            _repository.Persist(cid);
            Assert.Equal("Cyd", Value("SELECT Name FROM Authors WHERE AuthorId = 3"));

            _repository.Persist(unchanged);
            Assert.Equal("Cyd", Value("SELECT Name FROM Authors WHERE AuthorId = 3"));

            // Loaded through the base type Shape, yet an update of it must still reach the Shapes
            // row.
            var circle = _repository.GetInstance<Shape>(1);
            circle.DrawingId = 2;
            _repository.Persist(circle);
            Assert.Equal(1L, Count("Shapes WHERE ShapeId = 1 AND DrawingId = 2"));
        }

        [Fact]
        public void DeleteRemovesTheRowAndRecursivelyTheChildrenAndLinksButNotTheManyToManyRelatives()
        {
            var book = new Book { Title = "D1", Reviews = new List<Review> { new Review { Stars = 1 } } };
            var other = new Book { Title = "D2" };
            var author = new Author { Name = "Del", Books = new List<Book> { book, other } };
            _repository.Persist(author);

            _repository.Delete(other);
            Assert.Equal(1L, Count("Books WHERE AuthorId = " + author.Id));

            // The true argument makes the delete recursive: the author's remaining book and that
            // book's review go too.
            _repository.Delete(author, true);
            Assert.Equal(0L, Count("Authors WHERE AuthorId = " + author.Id) + Count("Books WHERE AuthorId = " + author.Id)
                             + Count("Reviews WHERE BookId = " + book.Id));

            // This author is built with only an Id and Tags. The delete must remove its AuthorTags
            // links but leave tag 1 itself in place.
            _repository.Delete(new Author { Id = 2, Tags = new List<Tag> { new Tag { TagId = 1 } } }, true);
            Assert.Equal(0L, Count("AuthorTags WHERE AuthorId = 2"));
            Assert.Equal(1L, Count("Tags WHERE TagId = 1"));

            var shape = new Circle { Kind = "C", DrawingId = 9 };
            _repository.Persist(shape);
            _repository.Delete(new Drawing { Id = 9, Shapes = new List<Shape> { shape } }, true);
            Assert.Equal(0L, Count("Shapes WHERE DrawingId = 9"));
        }

        [Fact]
        public void RecursiveDeleteRemovesEachOwnedChildThatAManyToManyRelativeLinksBackTo()
        {
            var tag = new Tag { Label = "back" };
            var shapes = new List<Shape> { new Circle { Kind = "C", DrawingId = 8, Tags = new StatefulList<Tag> { tag } },
                                           new Square { Kind = "S", DrawingId = 8, Tags = new StatefulList<Tag> { tag } } };
            shapes.ForEach(s => _repository.Persist(s));
            // Set only after persisting, so the cycle from tag back to shapes exists only during
            // the recursive delete, which must not loop or remove the tag.
            tag.Shapes = shapes;
            _repository.Delete(new Drawing { Id = 8, Shapes = shapes }, true);
            Assert.Equal(0L, Count("Shapes WHERE DrawingId = 8") + Count("ShapeTags WHERE TagId = " + tag.TagId));
            Assert.Equal(1L, Count("Tags WHERE TagId = " + tag.TagId));
        }

        [Fact]
        public void PersistWritesTheLinksAddedToAndRemovedFromTheListGetRelativesReturned()
        {
            var ann = _repository.GetInstance<Author>(1);
            // The list returned by GetRelatives tracks removals and additions, which Persist turns
            // into link deletes and inserts; the new tag "z" must first be inserted to get a
            // TagId.
            ann.Tags = _repository.GetRelatives<Tag, Author>(ann);
            ann.Tags.Remove(ann.Tags.Single(t => t.Label == "x"));
            ann.Tags.Add(new Tag { Label = "z" });
            _repository.Persist(ann);

            Assert.Equal(new[] { "y", "z" }, _repository.GetRelatives<Tag, Author>(ann).Select(t => t.Label).OrderBy(l => l));
            Assert.Equal(1L, Count("AuthorTags WHERE AuthorId = 1 AND TagId = " + ann.Tags.Single(t => t.Label == "z").TagId));
        }

        [Fact]
        public void PersistWritesALinkRecordedOnBothSidesOnce()
        {
            var author = new Author { Name = "Both", Tags = new StatefulList<Tag>() };
            // The same link sits in both author.Tags and tag.Authors, yet exactly one AuthorTags
            // row must result.
            var tag = new Tag { Label = "both", Authors = new StatefulList<Author> { author } };
            author.Tags.Add(tag);
            _repository.Persist(author);
            Assert.Equal(1L, Count("AuthorTags WHERE AuthorId = " + author.Id + " AND TagId = " + tag.TagId));
        }

        [Fact]
        public void ATransactionWritesItsChangesAtCompletionAndNoneAtAbortThenTheRepositoryIsImmediateAgain()
        {
            var first = new Author { Name = "T1" };
            var second = new Author { Name = "T2" };
            _repository.BeginTransaction();
            _repository.Persist(first);
            _repository.Persist(second);
            _repository.Delete(first);
            // Writes are held until CompleteTransaction. First is persisted and then deleted
            // within the transaction, so after completion only T2 exists. This assumes no seeded
            // author name starts with T.
            Assert.Equal(0L, Count("Authors WHERE Name LIKE 'T%'"));
            _repository.CompleteTransaction();
            Assert.Equal("T2", Value("SELECT Name FROM Authors WHERE Name LIKE 'T%'"));

            _repository.BeginTransaction();
            _repository.Delete(second);
            _repository.Persist(new Author { Name = "T3" });
            // Abort discards both queued changes. The following Complete and Abort, with no
            // transaction open, must neither throw nor write.
            _repository.AbortTransaction();
            _repository.CompleteTransaction();
            _repository.AbortTransaction();
            Assert.Equal("T2", Value("SELECT Name FROM Authors WHERE Name LIKE 'T%'"));

            _repository.Persist(new Author { Name = "T4" });
            // Outside a transaction the repository writes at once, so T2 and T4 give a count of 2.
            Assert.Equal(2L, Count("Authors WHERE Name LIKE 'T%'"));
        }

        [Fact]
        public void WithEnforceConcurrencyUpdatingARowAnotherCallerChangedOrDeletedRaisesConcurrencyException()
        {
            var changed = new Author { Name = "C1", Modified = new DateTime(2020, 1, 1) };
            var deleted = new Author { Name = "C2" };
            _repository.Persist(changed);
            _repository.Persist(deleted);
            var other = new DatabaseRepository("Library");
            var theirs = other.GetInstance<Author>(changed.Id);
            theirs.Name = "C1b";
            theirs.Modified = new DateTime(2021, 1, 1);
            other.Persist(theirs);
            other.Delete(new Author { Id = deleted.Id });

            // The other repository has already changed the first row and deleted the second. With
            // enforcement on, each update must detect that its row no longer matches, report the
            // Authors table, and write nothing.
            _repository.EnforceConcurrency = true;
            changed.Name = deleted.Name = "Mine";
            Assert.Equal("Authors", Assert.Throws<ConcurrencyException>(() => _repository.Persist(changed)).Table);
            Assert.Equal("Authors", Assert.Throws<ConcurrencyException>(() => _repository.Persist(deleted)).Table);
            Assert.Equal(0L, Count("Authors WHERE Name = 'Mine'"));
        }
    }
}
