using System;
using System.Collections.Generic;
using System.Windows;

namespace Calvirel.BrabeLor.Models
{
    /// <summary>
    /// An element on a movie's timeline.
    /// </summary>
    public interface IMovieElement
    {
        Guid UniqueID { get; }
        string Name { get; }
        LibraryName LibraryType { get; }
        string FullPath { get; }
        TimeSpan ReferenceStartTime { get; set; }
        TimeSpan ReferenceStopTime { get; set; }
    }

    /// <summary>
    /// An element that plays a part of its media file.
    /// </summary>
    public interface ISplitableMovieElement
    {
        TimeSpan StartTime { get; }
        TimeSpan StopTime { get; }
    }

    /// <summary>
    /// An element with a sound volume and fading.
    /// </summary>
    public interface IVolumeMovieElement
    {
        byte Volume { get; set; }
        SoundFadeInOut Fade { get; set; }
    }

    /// <summary>
    /// A transition between two elements.
    /// </summary>
    public interface ITransition
    {
        Guid TransitionID { get; }
    }

    /// <summary>
    /// A graphic laid over the movie.
    /// </summary>
    public interface IGraphic
    {
        Guid GraphicID { get; }
        double Angle { get; set; }
        Size Size { get; set; }
        Point Position { get; set; }
    }

    /// <summary>
    /// An element that shows text.
    /// </summary>
    public interface ILiteralMovieElement
    {
        string CapturedImagePath { get; set; }
        TextSupportType TextType { get; set; }
        List<TextArea> Areas { get; }
    }
}
