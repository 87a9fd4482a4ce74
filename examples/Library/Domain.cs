using System.Collections.Generic;

namespace LibraryExample
{
    /// <summary>
    /// The parent: its books are its children (Books.AuthorId), its genres are linked through AuthorGenres.
    /// </summary>
    public class Author
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public IList<Book> Books { get; set; }
        public IList<Genre> Genres { get; set; }
    }

    public class Book
    {
        public int Id { get; set; }
        public int AuthorId { get; set; }
        public string Title { get; set; }
        public int Year { get; set; }
    }

    public class Genre
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
