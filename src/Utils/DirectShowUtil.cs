using System;

namespace Calvirel.BrabeLor.Utils
{
    /// <summary>
    /// Reads media files' properties.
    /// DirectShow is not at hand: TagLibSharp reads the duration from the file's headers.
    /// </summary>
    public static class DirectShowUtil
    {
        /// <summary>
        /// The duration of a video or sound file.
        /// </summary>
        public static TimeSpan GetVideoDuration(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                return file.Properties.Duration;
            }
        }
    }
}
