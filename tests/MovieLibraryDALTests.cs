using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;
using Xunit;

namespace Calvirel.BrabeLor.DAL.Tests
{
    public class MovieLibraryDALTests : LibraryTestBase
    {
        private string WriteMovie(string path, string name)
        {
            // A new uniqueid each time; the library is checked by movie name only.
            return WriteFile(path, string.Format("<root><movie name=\"{0}\" uniqueid=\"{1}\"/></root>", name, Guid.NewGuid()));
        }

        private static string[] SavedNames()
        {
            return XElement.Load(Folders.GetMovieLibraryXMLFile()).Elements("movie").Select(m => (string)m.Attribute("name")).ToArray();
        }

        [Fact]
        public void RegisteredMoviesAreFoundAndRegisteringANameAgainUpdatesItsPath()
        {
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            Assert.True(library.AddMovieToLibraryXML(WriteMovie("one/holiday.xml", "Holiday")));
            Assert.True(library.AddMovieToLibraryXML(WriteMovie("birthday.xml", "Birthday")));
            // Same name in another case, at a new path.
            string moved = WriteMovie("two/holiday.xml", "HOLIDAY");
            Assert.True(library.AddMovieToLibraryXML(moved));

            ResetMovieLibrary();
            library = MovieLibraryDAL.GetInstance();
            Assert.True(library.IsMovieExists("holiday"));
            Assert.True(library.IsMovieExists("Birthday"));
            Assert.False(library.IsMovieExists("Wedding"));
            // The second registration of the name updated its entry instead of adding one.
            Assert.Equal(2, library.LibraryItemsCount);
            // The stored name keeps its first spelling while the path follows the newer file.
            XElement holiday = XElement.Load(Folders.GetMovieLibraryXMLFile()).Elements("movie").Single(m => (string)m.Attribute("name") == "Holiday");
            Assert.Equal(moved, (string)holiday.Attribute("fullpath"));
        }

        [Fact]
        public void RegisteringAMissingOrNamelessMovieFileFails()
        {
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            // None of these three failures adds an entry.
            Assert.Throws<ArgumentException>(() => library.AddMovieToLibraryXML(Path.Combine(m_folder, "missing.xml")));
            Assert.False(library.AddMovieToLibraryXML(WriteFile("empty.xml", "<root/>")));
            Assert.Throws<System.Xml.XmlException>(() => library.AddMovieToLibraryXML(WriteFile("broken.xml", "<root>")));
            Assert.Equal(0, library.LibraryItemsCount);
        }

        [Fact]
        public void RenameMovesTheFileAndRenamesTheMovieInTheLibraryAndInTheFile()
        {
            string path = WriteMovie(Folders.GetMovieXmlFile("Holiday"), "Holiday");
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            library.AddMovieToLibraryXML(path);

            string renamed = library.RenameMovieXmlfile(path, "Summer");

            Assert.Equal(Folders.GetMovieXmlFile("Summer"), renamed);
            Assert.False(File.Exists(path));
            Assert.Equal("Summer", (string)XElement.Load(renamed).Element("movie").Attribute("name"));
            Assert.Equal(new[] { "Summer" }, SavedNames());
            // The old path no longer exists after the move.
            Assert.Throws<ApplicationException>(() => library.RenameMovieXmlfile(path, "Winter"));

            // a name whose file is taken: the movie keeps its name and its file.
            WriteMovie(Folders.GetMovieXmlFile("Winter"), "Winter");
            // An empty string signals that the target file already exists.
            Assert.Equal(string.Empty, library.RenameMovieXmlfile(renamed, "Winter"));
            Assert.Equal(new[] { "Summer" }, SavedNames());
            Assert.Equal(renamed, (string)XElement.Load(Folders.GetMovieLibraryXMLFile()).Element("movie").Attribute("fullpath"));
            Assert.True(File.Exists(renamed));
        }

        [Fact]
        public void SwitchMovesTheSourceMovieBeforeTheTarget()
        {
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            foreach (string name in new[] { "A", "B", "C" })
            {
                library.AddMovieToLibraryXML(WriteMovie(name + ".xml", name));
            }
            // Each added movie goes first, so the last added leads.
            Assert.Equal(new[] { "C", "B", "A" }, SavedNames());

            // The source is placed just before the target.
            Assert.True(library.SwitchMusicItemToRootElement("A", "C"));
            Assert.Equal(new[] { "A", "C", "B" }, SavedNames());
            Assert.False(library.SwitchMusicItemToRootElement("A", "Unknown"));
            // An empty target name also gives false.
            Assert.False(library.SwitchMusicItemToRootElement("A", ""));
        }

        [Fact]
        public void RemoveMovieDeletesTheEntryAndTheMovieFile()
        {
            string path = WriteMovie(Folders.GetMovieXmlFile("Holiday"), "Holiday");
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            library.AddMovieToLibraryXML(path);

            Assert.True(library.RemoveMovie("Holiday"));
            Assert.False(File.Exists(path));
            Assert.Empty(SavedNames());
            // A movie already removed throws rather than returning false.
            ApplicationException error = Assert.Throws<ApplicationException>(() => library.RemoveMovie("Holiday"));
            Assert.Equal("Failed to find file: Holiday!", error.Message);
        }

        [Fact]
        public void RebuiltLibraryHoldsTheAddedMovies()
        {
            MovieLibraryDAL library = MovieLibraryDAL.GetInstanceFinal();
            Assert.True(library.AddMovieItemToLibraryXmlElement(new MovieItem { Name = "Holiday", FullPath = Folders.GetMovieXmlFile("Holiday") }));
            // Null is refused with false.
            Assert.False(library.AddMovieItemToLibraryXmlElement(null));
            library.SaveLibraryXmlFileFinal();

            // The library starts empty in this test, so a count of one after reloading is the item
            // added above.
            ResetMovieLibrary();
            library = MovieLibraryDAL.GetInstance();
            Assert.True(library.IsMovieExists("Holiday"));
            Assert.Equal(1, library.LibraryItemsCount);
        }
    }
}
