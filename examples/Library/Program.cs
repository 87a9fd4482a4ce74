/*
 * Builds a fresh database from the schema, then drives a repository through a full round: saving
 * an author with books and genres, loading with children, a filtered and paged query, reading
 * relatives, an update and a delete. Any exception is logged as critical, written to standard
 * error and turned into exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Logging;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Repository;

namespace LibraryExample
{
    public static class Program
    {
        /// <summary>
        /// The three entity tables get identity keys; AuthorGenres holds only the link columns of
        /// the many-to-many relationship.
        /// </summary>
        const string Schema = @"
CREATE TABLE Authors (AuthorId int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL)
CREATE TABLE Books (BookId int IDENTITY(1,1) PRIMARY KEY, AuthorId int NOT NULL, Title nvarchar(100) NOT NULL, Year int NOT NULL)
CREATE TABLE Genres (GenreId int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL)
CREATE TABLE AuthorGenres (AuthorId int NOT NULL, GenreId int NOT NULL)";

        /// <summary>
        /// Does a caller's part: creates the tables, then saves, loads, lists, changes and deletes through the repository.
        /// </summary>
        public static int Main()
        {
            // The log adapter's relative path and the database file both land in the output folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                // File.Delete does not throw when the file is missing, so the first run works too.
                File.Delete("Library.db");
                // The schema runs without a transaction on its own connection, disposed before the
                // repository starts.
                using (var database = new DataInterface(ConfigurationManager.ConnectionStrings["Library"]))
                    database.ExecuteCommand(Schema, false);
                Run(new DatabaseRepository("Library"));
                return 0;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex, Severities.Critical, "The library example failed.");
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        static void Run(DatabaseRepository repository)
        {
            var author = new Author
            {
                Name = "Ursula K. Le Guin",
                Books = new List<Book>
                {
                    new Book { Title = "A Wizard of Earthsea", Year = 1968 },
                    new Book { Title = "The Left Hand of Darkness", Year = 1969 },
                    new Book { Title = "The Dispossessed", Year = 1974 },
                    new Book { Title = "Rocannon's World", Year = 1966 }
                },
                // A StatefulList records what was added, so Persist writes the AuthorGenres link rows too.
                Genres = new StatefulList<Genre> { new Genre { Name = "Fantasy" }, new Genre { Name = "Science fiction" } }
            };
            // One call saves the author, its four books, both genres and the link rows; the ids
            // printed next are read back from the objects.
            repository.Persist(author);
            Console.WriteLine("Persisted author {0} with books {1} and genres {2}", author.Id,
                string.Join(", ", author.Books.Select(b => b.Id + " (author " + b.AuthorId + ")")), string.Join(", ", author.Genres.Select(g => g.Id)));

            // The identity child instruction asks for the author's books with no criteria of their
            // own.
            var loaded = repository.GetInstance(author.Id, new LoadInstruction<Author>().ChildInstruction<Book>(c => c));
            Console.WriteLine("Loaded author {0}: {1}, books: {2}", loaded.Id, loaded.Name, Titles(loaded.Books));

            // Year > 1966 keeps three books (1968, 1969, 1974); ordered by title they run A Wizard
            // of Earthsea, The Dispossessed, The Left Hand of Darkness, and the page takes two of
            // them.
            var page = new LoadInstruction<Book>()
                .Where(Criterion.Column("Year", "Books").GreaterThan((Literal)1966).ToClause())
                .OrderBy(Order.By().Ascending("Title", "Books")).Page(1).PageBy(2);
            Console.WriteLine("Books after 1966 by title, page 1 at 2 a page: {0}", Titles(repository.GetCollection(page)));

            Console.WriteLine("Genres of {0}: {1}", loaded.Name,
                string.Join(", ", repository.GetRelatives<Genre, Author>(loaded).Select(g => g.Name).OrderBy(n => n)));

            var book = loaded.Books.First(b => b.Year == 1974);
            book.Title = "The Dispossessed: An Ambiguous Utopia";
            repository.Persist(book);
            // GetInstance reads the book again, so the printed title is the stored one.
            Console.WriteLine("Changed book {0}, reloaded: {1}", book.Id, repository.GetInstance<Book>(book.Id).Title);

            repository.Delete(loaded.Books.First(b => b.Year == 1966));
            // The books are read through the repository rather than from loaded.Books, which this
            // code does not change after the delete.
            Console.WriteLine("After a delete, books of {0}: {1}", loaded.Name, Titles(repository.GetRelatives<Book, Author>(loaded)));
        }

        static string Titles(IEnumerable<Book> books)
        {
            // Each book appears as "Title (Year)", separated by semicolons.
            return string.Join("; ", books.Select(b => b.Title + " (" + b.Year + ")"));
        }
    }
}
