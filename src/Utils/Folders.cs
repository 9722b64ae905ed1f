using System;
using System.IO;

namespace Calvirel.BrabeLor.Utils
{
    /// <summary>
    /// Names the folders and files of the libraries.
    /// The application's folder holds the default libraries and the media shipped with the program;
    /// the document folder holds the user's own libraries, movies and thumbnails.
    /// Each getter makes sure the folder it names exists.
    /// </summary>
    public static class Folders
    {
        private const string LIBRARIES = "Libraries";
        private const string THUMBNAILS = "Thumbnails";
        private const string MEDIA = "Media";
        private const string MOVIES = "Movies";

        private static string m_applicationFolder = AppDomain.CurrentDomain.BaseDirectory;
        private static string m_documentFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "BrabeLor");

        /// <summary>
        /// The application's folder; the program's own folder unless set.
        /// </summary>
        public static string ApplicationFolder
        {
            get { return Ensure(m_applicationFolder); }
            set { m_applicationFolder = value; }
        }

        /// <summary>
        /// The user's document folder; a folder for the program under the user's documents unless set.
        /// </summary>
        public static string DocumentFolder
        {
            get { return Ensure(m_documentFolder); }
            set { m_documentFolder = value; }
        }

        #region Document folder

        public static string GetClipLibraryXMLFile()
        {
            return Path.Combine(DocumentFolder, "ClipLibraryRegister.xml");
        }

        /// <summary>
        /// The music library, read at start: the same file it is saved to.
        /// </summary>
        public static string GetMusicLibraryXMLFile()
        {
            return GetMusicLibraryXMLFileAtDocument();
        }

        public static string GetMusicLibraryXMLFileAtDocument()
        {
            return Path.Combine(DocumentFolder, "MusicLibrary.xml");
        }

        public static string GetMovieLibraryXMLFile()
        {
            return Path.Combine(DocumentFolder, "MovieLibrary.xml");
        }

        /// <summary>
        /// The folder of the movie files.
        /// </summary>
        public static string GetMovieLibraryDirectory()
        {
            return Ensure(Path.Combine(DocumentFolder, MOVIES));
        }

        public static string GetMovieXmlFile(string name)
        {
            return Path.Combine(GetMovieLibraryDirectory(), name + ".xml");
        }

        public static string GetTransitionLibraryXMLFileAtDocument()
        {
            return Path.Combine(DocumentFolder, "TransitionLibrary.xml");
        }

        public static string GetGraphicLibraryXMLfileAtDocument()
        {
            return Path.Combine(DocumentFolder, "GraphicLibrary.xml");
        }

        public static string CreatClipLibraryThumbNailPath(string name)
        {
            return GetThumbNailPath("Clips", name);
        }

        public static string CreatTransitionLibraryThumbNailPath(string name)
        {
            return GetThumbNailPath("Transitions", name);
        }

        public static string CreatGraphicLibraryThumbNailPath(string name)
        {
            return GetThumbNailPath("Graphics", name);
        }

        #endregion

        #region Application folder

        public static string GetTitleLibraryXMLFile()
        {
            return GetFile(ApplicationFolder, LIBRARIES, "TitleLibrary.xml");
        }

        public static string GetGraphicLibraryXMLFile()
        {
            return GetFile(ApplicationFolder, LIBRARIES, "GraphicLibrary.xml");
        }

        public static string GetTransitionLibraryXMLFile()
        {
            return GetFile(ApplicationFolder, LIBRARIES, "TransitionLibrary.xml");
        }

        /// <summary>
        /// The full path of a title library entry's file.
        /// </summary>
        public static string GetTitleFilePath(string file)
        {
            return GetFile(ApplicationFolder, "Titles", file);
        }

        public static string GetGraphicFilePath(string file)
        {
            return GetFile(ApplicationFolder, "Graphics", file);
        }

        public static string GetTransitionFilePath(string file)
        {
            return GetFile(ApplicationFolder, "Transitions", file);
        }

        public static string GetMovieIntroFilePath()
        {
            return GetFile(ApplicationFolder, MEDIA, "Intro.wmv");
        }

        public static string GetMovieOutroFilePath()
        {
            return GetFile(ApplicationFolder, MEDIA, "Outro.wmv");
        }

        #endregion

        /// <summary>
        /// The thumbnail image of a library's item: the same path for the same name.
        /// </summary>
        private static string GetThumbNailPath(string library, string name)
        {
            return GetFile(DocumentFolder, Path.Combine(THUMBNAILS, library), name + ".png");
        }

        /// <summary>
        /// A file of a folder under a base folder, the folder made sure to exist.
        /// </summary>
        private static string GetFile(string baseFolder, string folder, string file)
        {
            return Path.Combine(Ensure(Path.Combine(baseFolder, folder)), file);
        }

        private static string Ensure(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
