using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Calvirel.BrabeLor.Utils
{
    /// <summary>
    /// Converts images between System.Drawing, WPF and the text kept in the library files.
    /// </summary>
    public static class SelfDefineConvert
    {
        /// <summary>
        /// A System.Drawing bitmap as a WPF image.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Decode(stream);
            }
        }

        /// <summary>
        /// A System.Drawing bitmap as a WPF image of the size given.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap, int width, int height)
        {
            using (Bitmap scaled = new Bitmap(bitmap, width, height))
            {
                return ConvertBitmapToBitmapSource(scaled);
            }
        }

        /// <summary>
        /// An image as the text of a thumbnail attribute: its PNG in base64.
        /// </summary>
        public static string ConvertBitmapSourceToString(BitmapSource source)
        {
            return Convert.ToBase64String(Encode(source));
        }

        /// <summary>
        /// The image of a thumbnail attribute's text.
        /// </summary>
        public static BitmapSource ConvertStringToBitmapSource(string value)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(value)))
            {
                return Decode(stream);
            }
        }

        /// <summary>
        /// A WPF image as a System.Drawing image, to be saved to a file.
        /// </summary>
        public static Image ConvertBitmapSourceToImage(BitmapSource source)
        {
            using (MemoryStream stream = new MemoryStream(Encode(source)))
            using (Bitmap bitmap = new Bitmap(stream))
            {
                // a copy, so that the image no longer needs the stream.
                return new Bitmap(bitmap);
            }
        }

        private static byte[] Encode(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private static BitmapSource Decode(Stream stream)
        {
            stream.Position = 0;
            BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            frame.Freeze();
            return frame;
        }
    }
}
