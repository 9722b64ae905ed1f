using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;
using Xunit;

namespace Calvirel.BrabeLor.DAL.Tests
{
    /// <summary>
    /// Each test writes its own library file into the temporary folder before building a
    /// ClipLibraryDAL, which reads that file.
    /// </summary>
    public class ClipLibraryDALTests : LibraryTestBase
    {
        /// <summary>
        /// This id has letters, so ToUpper gives a different string and case-insensitive lookups
        /// are really tested.
        /// </summary>
        private const string BEACH = "aaaaaaaa-1111-1111-1111-111111111111";
        private const string SUNSET = "22222222-2222-2222-2222-222222222222";
        private const string OPENING = "33333333-3333-3333-3333-333333333333";

        /// <summary>
        /// What GetLibraryItemAt gives for one entry.
        /// </summary>
        private class Entry
        {
            public Guid UniqueID;
            public string Name, FullPath, ThumbnailPath;
            public TimeSpan Duration;
            public ClipLibraryDAL.ClipParameters Param;
            public LibraryName Type;
            public List<TextArea> Areas;
            public SourceType SourceType;
        }

        /// <summary>
        /// Null when GetLibraryItemAt reports no entry at that index.
        /// </summary>
        private static Entry Get(ClipLibraryDAL library, int index)
        {
            Entry e = new Entry();
            bool found = library.GetLibraryItemAt(index, ref e.UniqueID, ref e.Name, ref e.FullPath, ref e.ThumbnailPath, ref e.Duration,
                                                  ref e.Param, ref e.Type, ref e.Areas, ref e.SourceType);
            return found ? e : null;
        }

        /// <summary>
        /// Writes an empty thumbnail and an empty media file so the entry's paths exist. The
        /// default attributes give a 10 s duration; pass "" to leave the duration out. The fixed
        /// time lets tests compare it exactly.
        /// </summary>
        private string Clip(string type, string uniqueID, string name, string attributes = "duration=\"00:00:10\"")
        {
            string thumbnail = WriteFile(Folders.CreatClipLibraryThumbNailPath(name), "");
            return string.Format("<clip type=\"{0}\"><item uniqueid=\"{1}\" name=\"{2}\" fullpath=\"{3}\" sourcetype=\"0\" {4} " +
                                 "lastmodifiedtime=\"2026-01-02T03:04:05\" thumbnailpath=\"{5}\" /></clip>",
                                 type, uniqueID, name, WriteFile("media/" + name + ".wmv", ""), attributes, thumbnail);
        }

        private void WriteClipLibrary(params string[] clips)
        {
            WriteFile(Folders.GetClipLibraryXMLFile(), "<root version=\"\">" + string.Concat(clips) + "</root>");
        }

        private void WriteClipLibrary()
        {
            // One entry of each kind, in the order the tests index them: 0 clip, 1 photo, 2 intro.
            WriteClipLibrary(Clip("clip", BEACH, "Beach"), Clip("photo", SUNSET, "Sunset"), Clip("intro", OPENING, "Opening"));
        }

        private static string[] SavedNames()
        {
            // Reads the file on disk, so it shows what was saved rather than what the instance
            // holds.
            return XElement.Load(Folders.GetClipLibraryXMLFile()).Elements("clip").Select(c => (string)c.Element("item").Attribute("name")).ToArray();
        }

        [Fact]
        public void ListGivesEachEntryWithItsKind()
        {
            WriteClipLibrary();
            ClipLibraryDAL library = new ClipLibraryDAL();

            Assert.Equal(3, library.LibraryItemsCount);
            Entry beach = Get(library, 0);
            Assert.Equal(new Guid(BEACH), beach.UniqueID);
            Assert.Equal("Beach", beach.Name);
            Assert.Equal(Path.Combine(m_folder, "media/Beach.wmv"), beach.FullPath);
            Assert.Equal(Folders.CreatClipLibraryThumbNailPath("Beach"), beach.ThumbnailPath);
            Assert.Equal(TimeSpan.FromSeconds(10), beach.Duration);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), beach.Param.LastModifiedTime);
            Assert.Equal(LibraryName.CLIP, beach.Type);
            Assert.Equal(LibraryName.PHOTO, Get(library, 1).Type);
            Assert.Equal(LibraryName.INTRO_CLIP, Get(library, 2).Type);
            // An index past the last entry gives null.
            Assert.Null(Get(library, 3));
        }

        [Fact]
        public void ListSkipsAMissingMediaFileAndRefusesAnEntryWithoutItsDuration()
        {
            // Sunset gets no duration attribute.
            WriteClipLibrary(Clip("clip", BEACH, "Beach"), Clip("clip", SUNSET, "Sunset", ""));
            File.Delete(Path.Combine(m_folder, "media/Beach.wmv"));
            ClipLibraryDAL library = new ClipLibraryDAL();

            // The entry whose media file is gone gives null, not an exception.
            Assert.Null(Get(library, 0));
            Assert.Throws<FormatException>(() => Get(library, 1));
        }

        [Fact]
        public void ACorruptLibraryFileFailsToLoad()
        {
            WriteFile(Folders.GetClipLibraryXMLFile(), "<root>");
            Assert.Equal("Failed to load clip {0}!", Assert.Throws<ApplicationException>(() => new ClipLibraryDAL()).Message);
            // The titles library reports a broken file with a different message than the clip
            // library.
            WriteFile(Folders.GetTitleLibraryXMLFile(), "<root>");
            Assert.Equal("Failed to find file: {0}!", Assert.Throws<ApplicationException>(() => new TitlesLibraryDAL()).Message);
        }

        [Fact]
        public void RenameChangesTheNameOfTheEntryWithThatIdAndName()
        {
            WriteClipLibrary();
            ClipLibraryDAL library = new ClipLibraryDAL();

            // Both the id and the current name must match; an empty new name is refused.
            Assert.True(library.Rename(SUNSET, "Sunset", "Dusk"));
            Assert.False(library.Rename(BEACH, "Other", "Shore"));
            Assert.False(library.Rename(BEACH, "Beach", ""));
            Assert.Equal("Dusk", Get(library, 1).Name);
            library.Save();
            Assert.Equal(new[] { "Beach", "Dusk", "Opening" }, SavedNames());
            // A fresh instance reads the saved file, so the rename was persisted.
            Assert.Equal("Dusk", Get(new ClipLibraryDAL(), 1).Name);

            // a library file that no longer loads is left as it is.
            library = new ClipLibraryDAL();
            // The file breaks after the instance loaded it, so the instance still holds good
            // entries.
            WriteFile(Folders.GetClipLibraryXMLFile(), "<root>");
            Assert.False(library.Rename(BEACH, "Beach", "Shore"));
            Assert.Equal("<root>", File.ReadAllText(Folders.GetClipLibraryXMLFile()));
        }

        [Fact]
        public void SwitchMovesTheSourceEntryBeforeTheTarget()
        {
            WriteClipLibrary();
            ClipLibraryDAL library = new ClipLibraryDAL();

            // Switch saves on its own; no Save call is made before reading the file.
            Assert.True(library.SwitchClipItemToRootElement(OPENING, BEACH));
            Assert.Equal(new[] { "Opening", "Beach", "Sunset" }, SavedNames());
            // An id not in the library gives false.
            Assert.False(library.SwitchClipItemToRootElement(OPENING, Guid.Empty.ToString()));
        }

        [Fact]
        public void RemoveDeletesTheEntryAndItsThumbnail()
        {
            WriteClipLibrary();
            ClipLibraryDAL library = new ClipLibraryDAL();

            Assert.True(library.RemoveClipItemToRootElement(SUNSET));
            Assert.False(File.Exists(Folders.CreatClipLibraryThumbNailPath("Sunset")));
            Assert.Equal(new[] { "Beach", "Opening" }, SavedNames());
            // Removing the same id again gives false.
            Assert.False(library.RemoveClipItemToRootElement(SUNSET));
        }

        [Fact]
        public void ParametersAndRemoveClipFindTheClipByItsId()
        {
            WriteClipLibrary();
            ClipLibraryDAL library = new ClipLibraryDAL();
            ClipLibraryDAL.ClipParameters param = new ClipLibraryDAL.ClipParameters();

            Assert.True(library.GetLibraryItemParameters(SUNSET, ref param));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), param.LastModifiedTime);
            Assert.True(library.RemoveClipItemToRootElement(OPENING));
            // Both removal methods save to the file.
            Assert.True(library.RemoveClip(SUNSET.ToUpper()));
            Assert.False(library.RemoveClip(SUNSET));
            Assert.Equal(new[] { "Beach" }, SavedNames());
        }

        [Fact]
        public void TitleRemoveClipDeletesTheTitleWithThatId()
        {
            WriteFile(Folders.GetTitleLibraryXMLFile(), "<root><clip uniqueid=\"" + BEACH + "\" name=\"Opening\" /><clip uniqueid=\"" + SUNSET + "\" name=\"Ending\" /></root>");
            TitlesLibraryDAL titles = new TitlesLibraryDAL();

            // Upper case still matches the entry.
            Assert.True(titles.RemoveClip(BEACH.ToUpper()));
            Assert.False(titles.RemoveClip(BEACH));
            // A new instance reloads the file, so the removal was saved.
            titles = new TitlesLibraryDAL();
            Assert.False(titles.IsItemExists(BEACH));
            Assert.True(titles.IsItemExists(SUNSET));
            Assert.Equal(1, titles.LibraryItemsCount);
        }
    }
}
