using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Calvirel.BrabeLor.Utils
{
    /// <summary>
    /// Makes the thumbnails of media files.
    /// </summary>
    public static class Images
    {
        private const int THUMBNAIL_WIDTH = 160;
        private const int THUMBNAIL_HEIGHT = 120;
        private static readonly TimeSpan OpenTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan SeekTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The frame of a video at the position given; a file with no video, such as a photo, gives its own picture.
        /// </summary>
        public static BitmapSource GetVideoThumbnail(string path, TimeSpan position)
        {
            // A missing path throws here, before a player is opened.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Images: Unable to find the media file.", path);
            }

            // Volume 0 keeps the file silent; ScrubbingEnabled lets a paused player update its
            // frame when Position changes.
            MediaPlayer player = new MediaPlayer { Volume = 0, ScrubbingEnabled = true };
            bool failed = false;
            // A failed open ends the wait below at once instead of after the full timeout.
            player.MediaFailed += delegate { failed = true; };
            try
            {
                player.Open(new Uri(Path.GetFullPath(path)));
                player.Pause();
                // NaturalVideoWidth stays 0 until the media has opened, which only happens while
                // the dispatcher runs.
                Pump(() => failed || player.NaturalVideoWidth > 0, OpenTimeout);
                // Audio-only files, a failed open and an open taking over five seconds all end
                // here.
                if (player.NaturalVideoWidth == 0)
                {
                    return GetImageThumbnail(path);
                }

                // let the player show the frame at the position.
                player.Position = position;
                // No event tells when the seek is done, so this always waits the full 500 ms.
                Pump(() => false, SeekTimeout);

                // Keeps the aspect ratio: 1920x1080 gives 160 * 1080 / 1920 = 90. Multiplying
                // first keeps integer division exact enough; Max keeps very wide videos at least 1
                // pixel high.
                int height = Math.Max(1, THUMBNAIL_WIDTH * player.NaturalVideoHeight / player.NaturalVideoWidth);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawVideo(player, new Rect(0, 0, THUMBNAIL_WIDTH, height));
                }
                RenderTargetBitmap frame = new RenderTargetBitmap(THUMBNAIL_WIDTH, height, 96, 96, PixelFormats.Pbgra32);
                frame.Render(visual);
                // A frozen bitmap can be used from other threads.
                frame.Freeze();
                return frame;
            }
            finally
            {
                // Runs on the early return to GetImageThumbnail too.
                player.Close();
            }
        }

        /// <summary>
        /// The thumbnail of an image file.
        /// </summary>
        public static BitmapSource GetImageThumbnail(string path)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file at EndInit, so the file is not kept open.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Only the width is set, so the height follows the image's aspect ratio.
            image.DecodePixelWidth = THUMBNAIL_WIDTH;
            image.UriSource = new Uri(Path.GetFullPath(path));
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>
        /// A blank thumbnail, shown for a file that is missing.
        /// </summary>
        public static BitmapSource GetMissingFileThumbnail()
        {
            // Bgr32 uses 4 bytes per pixel: 160 * 4 = 640 bytes per row, 76,800 bytes in all.
            int stride = THUMBNAIL_WIDTH * 4;
            BitmapSource blank = BitmapSource.Create(THUMBNAIL_WIDTH, THUMBNAIL_HEIGHT, 96, 96, PixelFormats.Bgr32, null,
                                                     new byte[stride * THUMBNAIL_HEIGHT], stride);
            blank.Freeze();
            return blank;
        }

        /// <summary>
        /// Runs the dispatcher's work, which the player's events need, until done or the time is up.
        /// </summary>
        private static void Pump(Func<bool> done, TimeSpan timeout)
        {
            DateTime limit = DateTime.Now + timeout;
            while (!done() && DateTime.Now < limit)
            {
                // An empty call at Background priority returns only after the queued work of
                // higher priority has run.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                // Keeps the loop from spinning while the player works.
                Thread.Sleep(10);
            }
        }
    }
}
