/*
 * Provides the shared setup for the repository tests. A collection definition keeps them from
 * running in parallel, and a fixture rebuilds the database from one script of tables and seed
 * rows.
 */
using System;
using System.Configuration;
using System.IO;
using Mivenor.Data;
using Xunit;

namespace Mivenor.Repository.Tests
{
    /// <summary>
    /// Classes in the Library collection rebuild and read the same database, so running them side
    /// by side could let one class delete or recreate it under another.
    /// </summary>
    [CollectionDefinition("Library", DisableParallelization = true)]
    public class LibraryCollection
    {
    }

    /// <summary>
    /// Recreates the stand-in database with the test domain's tables and a few rows. ShapeTags names its
    /// shape column Shape, unlike the ShapeId key of Shapes.
    /// </summary>
    public class LibraryDatabase
    {
        /// <summary>
        /// Identity keys start at 1, so rows get ids in insert order: Ann, Bob and Cid are authors
        /// 1, 2 and 3, and books A1, A2 and B1 are 1, 2 and 3. The tests rely on these ids.
        /// AuthorTags and ShapeTags have no primary key.
        /// </summary>
        const string Schema = @"
CREATE TABLE Authors (AuthorId int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL, Modified datetime NULL)
CREATE TABLE Books (BookId int IDENTITY(1,1) PRIMARY KEY, AuthorId int NOT NULL, Title nvarchar(50) NULL)
CREATE TABLE Reviews (ReviewId int IDENTITY(1,1) PRIMARY KEY, BookId int NOT NULL, Stars int NOT NULL)
CREATE TABLE Tags (TagId int IDENTITY(1,1) PRIMARY KEY, Label nvarchar(50) NULL)
CREATE TABLE AuthorTags (AuthorId int NOT NULL, TagId int NOT NULL)
CREATE TABLE Shapes (ShapeId int IDENTITY(1,1) PRIMARY KEY, Kind nvarchar(1) NOT NULL, DrawingId int NOT NULL)
CREATE TABLE ShapeTags (Shape int NOT NULL, TagId int NOT NULL)
CREATE TABLE Drawings (DrawingId int PRIMARY KEY)
INSERT INTO Authors (Name) VALUES ('Ann') INSERT INTO Authors (Name) VALUES ('Bob') INSERT INTO Authors (Name) VALUES ('Cid')
INSERT INTO Books (AuthorId, Title) VALUES (1, 'A1') INSERT INTO Books (AuthorId, Title) VALUES (1, 'A2') INSERT INTO Books (AuthorId, Title) VALUES (2, 'B1')
INSERT INTO Reviews (BookId, Stars) VALUES (1, 5) INSERT INTO Reviews (BookId, Stars) VALUES (2, 3) INSERT INTO Reviews (BookId, Stars) VALUES (3, 4)
INSERT INTO Tags (Label) VALUES ('x') INSERT INTO Tags (Label) VALUES ('y')
INSERT INTO AuthorTags (AuthorId, TagId) VALUES (1, 1) INSERT INTO AuthorTags (AuthorId, TagId) VALUES (1, 2) INSERT INTO AuthorTags (AuthorId, TagId) VALUES (2, 1)
INSERT INTO Shapes (Kind, DrawingId) VALUES ('C', 1) INSERT INTO Shapes (Kind, DrawingId) VALUES ('S', 1)
INSERT INTO ShapeTags (Shape, TagId) VALUES (1, 1) INSERT INTO ShapeTags (Shape, TagId) VALUES (1, 2) INSERT INTO Drawings (DrawingId) VALUES (1)";

        public LibraryDatabase()
        {
            // Removes any Library.db left in the output directory before the script runs.
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library.db"));
            // The connection is looked up by the name Library in configuration, and the whole
            // script runs as one command.
            using (var database = new DataInterface(ConfigurationManager.ConnectionStrings["Library"]))
                database.ExecuteCommand(Schema, false);
        }
    }
}
