using System;
using System.IO;
using System.Reflection;
using Calvirel.BrabeLor.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calvirel.BrabeLor.DAL.Tests
{
    /// <summary>
    /// Points Folders' two base folders at a fresh temporary folder, and forgets the movie library's shared instance.
    /// </summary>
    public abstract class LibraryTestBase : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own folder.
        /// </summary>
        protected readonly string m_folder = Path.Combine(Path.GetTempPath(), "dal-tests-" + Guid.NewGuid().ToString("N"));

        protected LibraryTestBase()
        {
            // These paths are static and shared, which is why the assembly turns off parallel
            // tests.
            Folders.ApplicationFolder = Path.Combine(m_folder, "application");
            Folders.DocumentFolder = Path.Combine(m_folder, "documents");
            ResetMovieLibrary();
        }

        /// <summary>
        /// Makes the next MovieLibraryDAL.GetInstance() load the library file anew.
        /// </summary>
        protected static void ResetMovieLibrary()
        {
            // The field is found by name; if it is renamed, GetField returns null and this throws.
            typeof(MovieLibraryDAL).GetField("m_dal", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Writes a file under the temporary folder and returns its path.
        /// </summary>
        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(m_folder, name);
            // Creates subfolders such as "media" named in the path.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // Dropped before the folder goes, so no instance built on it reaches the next test.
            ResetMovieLibrary();
            Directory.Delete(m_folder, true);
        }
    }
}
