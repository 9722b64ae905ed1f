/*
 * These classes model the elements of a movie's timeline. MovieElement holds what every element
 * has: identity, thumbnail, library kind, file path and names, all fixed by its constructor.
 * SplitableMovieElement adds the start and stop times within the media file. Clips and sounds add
 * volume and fading, while photos add nothing. Titles, transitions and graphics derive from
 * MovieElement directly and carry their own ID beside UniqueID. Each constructor hands its shared
 * values down the chain to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Calvirel.BrabeLor.Models
{
    /// <summary>
    /// What every element of a movie's timeline keeps.
    /// </summary>
    public abstract class MovieElement : IMovieElement
    {
        /// <summary>
        /// Stores every value as given, with no checks, so a null thumbnail, path or name is kept.
        /// The private setters make this constructor the only place these values are set.
        /// </summary>
        protected MovieElement(Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath, string name, string btName)
        {
            UniqueID = uniqueID;
            Thumbnail = thumbnail;
            LibraryType = type;
            FullPath = fullPath;
            Name = name;
            BtName = btName;
        }

        public Guid UniqueID { get; private set; }
        public BitmapSource Thumbnail { get; private set; }
        public LibraryName LibraryType { get; private set; }
        public string FullPath { get; private set; }
        public string Name { get; private set; }
        public string BtName { get; private set; }
        /// <summary>
        /// These are the only base values settable after construction; the constructor leaves them
        /// at TimeSpan.Zero until they are assigned.
        /// </summary>
        public TimeSpan ReferenceStartTime { get; set; }
        public TimeSpan ReferenceStopTime { get; set; }
    }

    /// <summary>
    /// What the elements that play a part of their media file keep.
    /// </summary>
    public abstract class SplitableMovieElement : MovieElement, ISplitableMovieElement
    {
        /// <summary>
        /// Keeps the in-file times as given; nothing checks that the start comes before the stop.
        /// </summary>
        protected SplitableMovieElement(Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath, TimeSpan startTimeInFile,
                                        TimeSpan stopTimeInFile, string name, string btName)
            : base(uniqueID, thumbnail, type, fullPath, name, btName)
        {
            StartTime = startTimeInFile;
            StopTime = stopTimeInFile;
        }

        public TimeSpan StartTime { get; private set; }
        public TimeSpan StopTime { get; private set; }
    }

    /// <summary>
    /// A video clip on the timeline.
    /// </summary>
    public class ClipElement : SplitableMovieElement, IVolumeMovieElement
    {
        public ClipElement(Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath, TimeSpan startTimeInFile,
                           TimeSpan stopTimeInFile, string name, string btName)
            : base(uniqueID, thumbnail, type, fullPath, startTimeInFile, stopTimeInFile, name, btName)
        {
        }

        /// <summary>
        /// Volume is a byte, so it ranges from 0 to 255. It starts at 0, and Fade starts at None,
        /// the enum's first member.
        /// </summary>
        public byte Volume { get; set; }
        public SoundFadeInOut Fade { get; set; }
    }

    /// <summary>
    /// A photo on the timeline.
    /// </summary>
    public class PhotoElement : SplitableMovieElement
    {
        /// <summary>
        /// Adds nothing to its base; the in-file times are passed through unchanged.
        /// </summary>
        public PhotoElement(Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath, TimeSpan startTimeInFile,
                            TimeSpan stopTimeInFile, string name, string btName)
            : base(uniqueID, thumbnail, type, fullPath, startTimeInFile, stopTimeInFile, name, btName)
        {
        }
    }

    /// <summary>
    /// A music or sound effect on the timeline.
    /// </summary>
    public class SoundElement : SplitableMovieElement, IVolumeMovieElement
    {
        public SoundElement(Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath, TimeSpan startTimeInFile,
                            TimeSpan stopTimeInFile, string name, string btName)
            : base(uniqueID, thumbnail, type, fullPath, startTimeInFile, stopTimeInFile, name, btName)
        {
        }

        public byte Volume { get; set; }
        public SoundFadeInOut Fade { get; set; }
    }

    /// <summary>
    /// A title, credit or outro with its text areas on the timeline.
    /// </summary>
    public class TitleElement : MovieElement, ILiteralMovieElement
    {
        /// <summary>
        /// The start and stop times are kept here rather than through SplitableMovieElement, so a
        /// title does not implement ISplitableMovieElement. The areas list is stored as a
        /// reference, so later changes the caller makes to that list show in Areas.
        /// </summary>
        public TitleElement(Guid titleID, Guid uniqueID, BitmapSource thumbnail, LibraryName type, TimeSpan startTime, TimeSpan stopTime,
                            string fullPath, string name, string btName, List<TextArea> areas)
            : base(uniqueID, thumbnail, type, fullPath, name, btName)
        {
            TitleID = titleID;
            StartTime = startTime;
            StopTime = stopTime;
            Areas = areas;
        }

        public Guid TitleID { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public TimeSpan StopTime { get; private set; }
        public List<TextArea> Areas { get; private set; }
        /// <summary>
        /// Starts as null, with TextType at NotSupport, until it is set.
        /// </summary>
        public string CapturedImagePath { get; set; }
        public TextSupportType TextType { get; set; }
    }

    /// <summary>
    /// A transition between two elements of the timeline.
    /// </summary>
    public class TransitionElement : MovieElement, ITransition
    {
        /// <summary>
        /// Takes only a duration; a transition has no start or stop times of its own.
        /// </summary>
        public TransitionElement(Guid transitionID, Guid uniqueID, BitmapSource thumbnail, LibraryName type, TimeSpan duration,
                                 string fullPath, string name, string btName)
            : base(uniqueID, thumbnail, type, fullPath, name, btName)
        {
            TransitionID = transitionID;
            Duration = duration;
        }

        public Guid TransitionID { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    /// <summary>
    /// A graphic laid over the movie, with its text areas.
    /// </summary>
    public class GraphicElement : MovieElement, IGraphic, ILiteralMovieElement
    {
        /// <summary>
        /// No times are given here. Angle stays 0, and Size and Position stay at their zero
        /// defaults until set. The areas list is kept by reference.
        /// </summary>
        public GraphicElement(Guid graphicID, Guid uniqueID, BitmapSource thumbnail, LibraryName type, string fullPath,
                              string name, string btName, List<TextArea> areas)
            : base(uniqueID, thumbnail, type, fullPath, name, btName)
        {
            GraphicID = graphicID;
            Areas = areas;
        }

        public Guid GraphicID { get; private set; }
        public double Angle { get; set; }
        public Size Size { get; set; }
        public Point Position { get; set; }
        public List<TextArea> Areas { get; private set; }
        public string CapturedImagePath { get; set; }
        public TextSupportType TextType { get; set; }
    }
}
