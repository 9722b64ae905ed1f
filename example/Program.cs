/*
 * Registers each movie file named on the command line in the movie library of the given document
 * folder and prints the result for each file. The document folder is set before the library
 * instance is fetched. Each file then goes to AddMovieToLibraryXML, and a registered movie is
 * looked up again by its name. A failure in one file is printed and the loop goes on.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Calvirel.BrabeLor.DAL;
using Calvirel.BrabeLor.Utils;

namespace Calvirel.BrabeLor.Example
{
    /// <summary>
    /// Registers movie files in the movie library of a document folder, as the program does.
    /// Usage: Example.exe documentFolder movie.xml [movie.xml ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example.exe documentFolder movie.xml [movie.xml ...]");
                return 1;
            }

            // Set first, so that the paths Folders names, including the library file printed at
            // the end, lie under this folder.
            Folders.DocumentFolder = args[0];
            MovieLibraryDAL library = MovieLibraryDAL.GetInstance();
            foreach (string movieFile in args.Skip(1))
            {
                try
                {
                    if (!library.AddMovieToLibraryXML(movieFile))
                    {
                        Console.WriteLine("{0}: not registered: no movie in the file", movieFile);
                        continue;
                    }
                    // Reads the name attribute of the file's first movie element; First throws if
                    // there is none, and that exception goes to the catch below.
                    string name = (string)XElement.Load(movieFile).Descendants("movie").First().Attribute("name");
                    Console.WriteLine("{0}: registered, found in the library: {1}", name, library.IsMovieExists(name));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: not registered: {1}", movieFile, ex.Message);
                }
            }

            Console.WriteLine("Movies in the library: {0}", library.LibraryItemsCount);
            Console.WriteLine("Library file: {0}", Folders.GetMovieLibraryXMLFile());
            // Returns zero even when some files were not registered; only too few arguments give
            // 1.
            return 0;
        }
    }
}
