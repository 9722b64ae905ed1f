using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Calvirel.BrabeLor.Models
{
    /// <summary>
    /// An item handed to a library to be added.
    /// </summary>
    public interface ILibraryItem
    {
        SourceType SourceType { get; }
    }

    /// <summary>
    /// What the items of the clip, music, transition and graphic libraries share.
    /// </summary>
    public abstract class LibraryItem : ILibraryItem
    {
        public Guid UniqueID { get; set; }
        public string Name { get; set; }
        public SourceType SourceType { get; set; }
    }

    /// <summary>
    /// A movie of the movie library.
    /// </summary>
    public class MovieItem : ILibraryItem
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public SourceType SourceType { get; set; }
    }

    /// <summary>
    /// A music or sound effect of the music library.
    /// </summary>
    public class MusicItem : LibraryItem
    {
        public LibraryName LibraryType { get; set; }
        public string FullPath { get; set; }
    }

    /// <summary>
    /// A clip, photo, intro or outro of the clip library.
    /// </summary>
    public class ClipItem : LibraryItem
    {
        public LibraryName LibraryType { get; set; }
        public string FullPath { get; set; }
        public BitmapSource ThumbNail { get; set; }
    }

    /// <summary>
    /// A title or credit of the clip library.
    /// </summary>
    public class TitleItem : ClipItem
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan StopTime { get; set; }
        public List<TextArea> SupportedAreas { get; set; }
    }

    /// <summary>
    /// A transition of the transition library.
    /// </summary>
    public class TransitionItem : LibraryItem
    {
        public string Description { get; set; }
        public string Filename { get; set; }
        public BitmapSource ThumbNail { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan StopTime { get; set; }
    }

    /// <summary>
    /// A graphic of the graphic library.
    /// </summary>
    public class GraphicItem : LibraryItem
    {
        public string Description { get; set; }
        public string Filename { get; set; }
        public BitmapSource ThumbNail { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan StopTime { get; set; }
        public TextSupportType TextType { get; set; }
        public GraphicLocation Location { get; set; }
        public int Size { get; set; }
        public List<TextArea> SupportedAreas { get; set; }
    }
}
