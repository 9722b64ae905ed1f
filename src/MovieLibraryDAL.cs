/*
 * Keeps a library index of movies in XML, one movie element per movie holding its name and the
 * path of that movie's own XML file, and reads and writes those per-movie files. SaveMovie writes
 * a movie file whose single movie element holds one item child per video, music or graphic
 * element. AddMovieToLibraryXML then registers that file in the index. LoadMovie finds an index
 * entry by name, ignoring case, loads the file it points to and rebuilds the element objects by
 * type. The in-memory index (m_rootElement) and its path (m_libraryXmlFile) come from the base
 * class and are shared by every method, and most methods that change the index write it to disk at
 * once. GetInstance hands out one shared object, while GetInstanceFinal,
 * AddMovieItemToLibraryXmlElement and SaveLibraryXmlFileFinal rebuild the index from scratch and
 * write it.
 */
namespace Calvirel.BrabeLor.DAL {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Calvirel.BrabeLor.Models;
    using Calvirel.BrabeLor.Utils;

    public class MovieLibraryDAL : LibraryXML {
        #region Constants

        /// <summary>
        /// Element and attribute names shared by the writer (SaveMovie and its Append helpers) and
        /// the reader (LoadMovie), so renaming one stops movie files that were saved earlier from
        /// loading.
        /// </summary>
        private const string MOVIE = "movie";
        private const string CLIPS = "clips";
        private const string TRANSITIONS = "transitions";
        private const string MX = "mx";
        private const string FX = "fx";
        private const string GRAPHICS = "graphics";
        private const string ITEM = "item";
        private const string GRAPHICID = "graphicid";
        private const string TRANSITIONID = "transitionid";

        private const string STARTTIME = "starttime";
        private const string STOPTIME = "stoptime";
        private const string STARTTIMEINFILE = "starttimeinfile";
        private const string STOPTIMEINFILE = "stoptimeinfile";
        private const string CAPTUREDIMAGEPATH = "capturedimage";

        private const string VOLUME = "volume";
        private const string FADE = "fade";
        private const string TITLE = "title";
        private const string DIRECTOR = "director";
        private const string GRAPHICANGLE = "graphicangle";
        private const string GRAPHICSIZE = "graphicsize";
        private const string GRAPHICLOCATION = "graphiclocation";

        #endregion

        /// <summary>
        /// The shared instance. GetInstance creates it on the first call, and GetInstanceFinal
        /// replaces it with an object that starts from an empty index.
        /// </summary>
        private static MovieLibraryDAL m_dal;

        /// <summary>
        /// Replaces the shared instance with a fresh one whose index is empty, so later GetInstance
        /// calls also see the empty index until it is filled and saved.
        /// </summary>
        public static MovieLibraryDAL GetInstanceFinal() {
            m_dal = new MovieLibraryDAL("save");
            return m_dal;
        }

		/// <summary>
		/// The purpose argument is not read. The constructor only sets the library path and starts
		/// an empty index document, ignoring what is already on disk.
		/// </summary>
		public MovieLibraryDAL(string purpose)
		{
			m_libraryXmlFile = Folders.GetMovieLibraryXMLFile();
			m_rootElement = CreateXMLDoc();
		}
		/// <summary>
		/// Appends one movie entry holding only name and full path to the in-memory index, without
		/// saving. Returns false for null; any exception is logged and also yields false.
		/// </summary>
		public bool AddMovieItemToLibraryXmlElement(ILibraryItem item)
		{

			if (null == item)
				return false;
			try
			{
				// An item that is not a MovieItem gives null here, so the next line throws and the
				// catch returns false.
				MovieItem movieItem = item as MovieItem;
				m_rootElement.Add(new XElement(MOVIE, new XAttribute(NAME, movieItem.Name), new XAttribute(FULLPATH, movieItem.FullPath)));
				return true;
			}

			catch (Exception ex)
			{
				Trace.Error("Movie Library fail to Add the move item to Xml Element Error:", ex);
				return false;
			}
		}

		/// <summary>
		/// Writes the in-memory index to the library file. Does nothing when no index document
		/// exists.
		/// </summary>
		public void SaveLibraryXmlFileFinal()
		{
			if (null == m_rootElement)
				return;
			// The path is read again from Folders, so the file is written wherever that currently
			// points.
			m_libraryXmlFile = Folders.GetMovieLibraryXMLFile();
			m_rootElement.Save(m_libraryXmlFile);
		}


		/// <summary>
		/// Lazily creates the shared instance on the first call and returns the same object
		/// afterwards. If the constructor throws, m_dal stays null and the next call tries again.
		/// </summary>
		public static MovieLibraryDAL GetInstance() {
			if (m_dal == null) {
				m_dal = new MovieLibraryDAL();
			}

			return m_dal;
		}

		/// <summary>
		/// Loads the index from the library file. A missing file gives an empty index, while a file
		/// that exists but fails to load is logged and rethrown.
		/// </summary>
		private MovieLibraryDAL() {
			m_collectionElementName = MOVIE;
			m_libraryXmlFile = Folders.GetMovieLibraryXMLFile();
			// With no file on disk, the empty document exists only in memory until a save method
			// writes it.
			if (!File.Exists(m_libraryXmlFile)) {
                Trace.Warning("Movie Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
				m_rootElement = CreateXMLDoc();
				return;
			}

			try {
				m_rootElement = XElement.Load(m_libraryXmlFile);
                XAttribute versionAttr = m_rootElement.Attribute(VERSION);
                // The index is replaced by an empty one only when the file has a version attribute
                // and IsUpdateNeeded reports it outdated.
                if (versionAttr != null && IsUpdateNeeded(versionAttr.Value))
                {
					Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)versionAttr);
                    m_rootElement = CreateXMLDoc();
                }
			}
            catch (Exception ex)
			{
                Trace.Warning("Movie Library DAL: Error loading library xml file.", ex);
				// Rethrowing makes GetInstance fail too, so no instance with a half-loaded index
				// is kept.
				throw;
			}
		}
        
        /// <summary>
        /// Reports every version as current, so a loaded library file is kept whatever its version
        /// attribute says.
        /// </summary>
        protected override bool IsUpdateNeeded(string version)
        {
            return false;
        }

		/// <summary>
		/// True when any index entry has this name, compared ignoring case; for example "Trip"
		/// matches an entry named "TRIP".
		/// </summary>
		public bool IsMovieExists(string movieName) {
            IEnumerable<XElement> movies = from c in m_rootElement.Descendants(MOVIE)
		                                   where String.Compare(GetValidStringValue(c, NAME), movieName, true) == 0
		                                   select c;
		    return movies.Count() > 0;
		}

		/// <summary>
		/// Reads the summary of a movie straight from its movie file, without consulting the index.
		/// Throws ArgumentException for an empty path or a missing file, and returns false when the
		/// file has no movie element.
		/// </summary>
		public bool GetMovieByXmlPath(string movieXmlFile, ref Guid uniqueID, ref string movieName, ref string description, 
									  ref TimeSpan duration, ref BitmapSource thumbnail) {
			if (String.IsNullOrEmpty(movieXmlFile)) {
				throw new ArgumentException("Movie Library DAL: The movie xml file is null.");
			}
			if (!File.Exists(movieXmlFile)) {
				throw new ArgumentException(String.Format("Movie Library DAL: The movie xml file {0} does not exits.", movieXmlFile));
			}

            bool ret = false;
            try
            {
                var xdoc = XElement.Load(movieXmlFile);
                if (xdoc == null)
                {
                    return ret;
                }

                IEnumerable<XElement> items = from c in xdoc.Descendants(MOVIE)
											  select c;
                // Only the first movie element is read, and the loop ends after it.
                foreach (XElement item in items)
				{
                    // The uniqueid attribute must exist; without it, Value on null throws, and the
                    // catch logs and rethrows.
                    uniqueID = ConvertToGuid(item.Attribute(UNIQUEID).Value);
					movieName = GetValidStringValue(item, NAME);
					description = GetValidStringValue(item, DESCRIPTION);
					duration = GetValidTimeSpanValue(item, DURATION);
					var thumbnailData = GetValidStringValue(item, THUMBNAIL);
					thumbnail = SelfDefineConvert.ConvertStringToBitmapSource(thumbnailData);
                    ret = true;
					break;
                }
            }
			catch (Exception ex) {
                Trace.Error("Movie Library DAL: Unable to get movie from {0}, {1}", movieXmlFile, ex);
				throw;
			}

			return ret;
		}

		/// <summary>
		/// Returns the summary of the movie at a position in the index, counted in document order,
		/// by loading the movie file that entry points to. filePath receives the path taken from
		/// the index entry.
		/// </summary>
		public bool GetMovieAt(int index, ref Guid uniqueID, ref string movieName, ref string filePath, ref string description, 
							   ref TimeSpan duration, ref BitmapSource thumbnail) {
			if (m_rootElement == null) {
				return false;
			}

			bool ret = false;
			XElement xdoc = null;
			try {
				IEnumerable<XElement> items = from c in m_rootElement.Descendants(MOVIE)
											  select c;

				int count = items.Count();
				// An out-of-range index returns false without throwing; with 3 entries, index 3
				// fails the test 3 > 3 and gives false.
				if (index >= 0 && count > index) {
					XElement item = items.ElementAt(index);
					string fullPath = GetValidStringValue(item, FULLPATH);
					// A missing or unreadable movie file throws here and is rethrown after
					// logging.
					xdoc = XElement.Load(fullPath);
					if (xdoc == null) {
						return ret;
					}

					IEnumerable<XElement> movies = from c in xdoc.Descendants(MOVIE)
											       select c;
					foreach (XElement movie in movies) {
                        uniqueID = ConvertToGuid(movie.Attribute(UNIQUEID).Value);
						movieName = GetValidStringValue(movie, NAME);
						filePath = fullPath;
						description = GetValidStringValue(movie, DESCRIPTION);
						duration = GetValidTimeSpanValue(movie, DURATION);
						var thumbnailData = GetValidStringValue(movie, THUMBNAIL);
						thumbnail = SelfDefineConvert.ConvertStringToBitmapSource(thumbnailData);

						ret = true;
						break;
					}
				}
			}
			catch (Exception ex) {
                Trace.Error("Movie Library DAL: Unable to get movie at {0}, {1}", index, ex);
				throw;
			}
			return ret;
		}

		/// <summary>
		/// Writes a whole movie to its own XML file: one movie element with summary attributes,
		/// then one item child per element in the order videos, musics, graphics. The file is
		/// written only if building the XML succeeded, and the index is not changed; callers use
		/// AddMovieToLibraryXML for that.
		/// </summary>
		public bool SaveMovie(string movieName, string movieTitle, string movieDirector, string description, TimeSpan duration, Guid uniqueID, BitmapSource thumbnail,
							  ObservableCollection<IMovieElement> videos, ObservableCollection<IMovieElement> musics, ObservableCollection<IMovieElement> graphics) {
			// The output path comes from the movie name, so saving under an existing name
			// overwrites that file.
			string filePath = Folders.GetMovieXmlFile(movieName);
			// Create the Xml root element
			XElement xml = CreateXMLDoc();
			bool exceptionThrow = false;
			try {
				BitmapSource movieThumbnail = thumbnail;
				// Without a thumbnail, a blank 320x240 bitmap is converted and stored, so the
				// thumbnail attribute is always written.
				if (null == movieThumbnail) {
					using (var bitmap = new System.Drawing.Bitmap(320, 240)) {
						movieThumbnail = SelfDefineConvert.ConvertBitmapToBitmapSource(bitmap, bitmap.Width, bitmap.Height);
					}
				}

				XElement root = new XElement(MOVIE,
											 new XAttribute(NAME, movieName),
											 new XAttribute(TITLE, movieTitle),
                                             new XAttribute(DIRECTOR, movieDirector),
											 new XAttribute(UNIQUEID, uniqueID),
											 new XAttribute(DESCRIPTION, description),
											 new XAttribute(DURATION, duration.ToString()),
											 new XAttribute(THUMBNAIL, SelfDefineConvert.ConvertBitmapSourceToString(movieThumbnail))
				);

				// Video items get every attribute group a video may need. Each helper writes only
				// when the item implements its interface, so a clip, title or transition picks up
				// just its own attributes.
				foreach (IMovieElement item in videos) {
					XElement node = new XElement(ITEM);

					AppendIMovieElement(item, node);
					AppendISplitableMovieElement(item, node);
					AppendIVolumeMovieElement(item, node);
					AppendITransition(item, node);
					AppendILiteralMovieElement(item, node);

					root.Add(node);
				}

				// Music items carry timing and volume only; they get no transition, text or
				// graphic attributes.
				foreach (IMovieElement item in musics) {
					XElement node = new XElement(ITEM);

					AppendIMovieElement(item, node);
					AppendISplitableMovieElement(item, node);
					AppendIVolumeMovieElement(item, node);
					
					root.Add(node);
				}

				// Graphics get placement and text attributes but no in-file times or volume.
				foreach (IMovieElement item in graphics) {
					XElement node = new XElement(ITEM);

					AppendIMovieElement(item, node);
					AppendIGraphic(item, node);
					AppendILiteralMovieElement(item, node);

					root.Add(node);
				}

				xml.Add(root);
			}
			catch (Exception ex) {
                Trace.Error("Movie Library DAL: Unable to save movie to xml.", ex);
				exceptionThrow = true;
				throw;
			}
			finally {
				// The finally block runs after the rethrow too, so the flag is what stops a
				// partial document from being saved.
				if (!exceptionThrow) {
					xml.Save(filePath);
				}
			}
			return true;
		}

		#region Save subroutine

		/// <summary>
		/// Attributes every item carries. LoadMovie needs uniqueid and type on every item, and the
		/// type is written as the enum name so Enum.TryParse can read it back.
		/// </summary>
		private void AppendIMovieElement(IMovieElement item, XElement node) {
            node.SetAttributeValue(UNIQUEID, item.UniqueID.ToString());
            node.SetAttributeValue(STARTTIME, item.ReferenceStartTime.ToString());
			node.SetAttributeValue(STOPTIME, item.ReferenceStopTime.ToString());
			node.SetAttributeValue(NAME, item.Name);
			node.SetAttributeValue(TYPE, ConvertLibraryTypeToString(item.LibraryType));
			node.SetAttributeValue(FULLPATH, item.FullPath);
		}

		/// <summary>
		/// In-file start and stop times give the part of the source file that is used, while the
		/// reference times give the item's place on the movie timeline.
		/// </summary>
		private void AppendISplitableMovieElement(IMovieElement item, XElement node) {
			if (item is ISplitableMovieElement) {
				ISplitableMovieElement splittableElement = item as ISplitableMovieElement;
				node.SetAttributeValue(STARTTIMEINFILE, splittableElement.StartTime.ToString());
				node.SetAttributeValue(STOPTIMEINFILE, splittableElement.StopTime.ToString());
			}
		}

		/// <summary>
		/// The transition id is what LoadMovie uses to look up the transition thumbnail.
		/// </summary>
		private void AppendITransition(IMovieElement item, XElement node) {
			if (item is ITransition) {
				ITransition transition = item as ITransition;
				node.SetAttributeValue(TRANSITIONID, transition.TransitionID.ToString());
			}
		}

		/// <summary>
		/// Graphic id plus rotation, size and position; LoadMovie applies each of these only when
		/// its attribute is present.
		/// </summary>
		private void AppendIGraphic(IMovieElement item, XElement node) {
			if (item is IGraphic) {
				IGraphic graphicElement = item as IGraphic;
				node.SetAttributeValue(GRAPHICID, graphicElement.GraphicID.ToString());
				node.SetAttributeValue(GRAPHICANGLE, graphicElement.Angle);
				// Size and position are formatted with the invariant culture so the written
				// numbers do not depend on the machine's regional settings.
				node.SetAttributeValue(GRAPHICSIZE, graphicElement.Size.ToString(CultureInfo.InvariantCulture));
				node.SetAttributeValue(GRAPHICLOCATION, graphicElement.Position.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Volume is written as text, and Fade as its integer value; LoadMovie reads them back with
		/// GetValidVolumeValue and GetValidFadeValue.
		/// </summary>
		private void AppendIVolumeMovieElement(IMovieElement item, XElement node) {
			if (item is IVolumeMovieElement) {
				IVolumeMovieElement volumeElement = item as IVolumeMovieElement;
				node.SetAttributeValue(VOLUME, volumeElement.Volume.ToString());
				node.SetAttributeValue(FADE, Convert.ToInt32(volumeElement.Fade));
			}
		}

		/// <summary>
		/// Text-carrying elements store the captured image path, the text type as an integer and,
		/// when present, their text areas through the base class's SaveTextAreas.
		/// </summary>
		private void AppendILiteralMovieElement(IMovieElement item, XElement node) {
			if (item is ILiteralMovieElement) {
				ILiteralMovieElement text = item as ILiteralMovieElement;
				node.SetAttributeValue(CAPTUREDIMAGEPATH, text.CapturedImagePath);
				node.SetAttributeValue(TEXTTYPE, ConvertTextSupportTypeToInt(text.TextType));
				// With no areas, no text area data is written, and LoadMovie then reads whatever
				// GetTextAreas yields for an item without them.
				if (text.Areas != null) {
                    SaveTextAreas(node, text.Areas.ToList());
				}
			}
		}

		#endregion

		/// <summary>
		/// Registers a movie file in the index under the name stored inside that file, then saves
		/// the index. An entry with the same name, ignoring case, is repointed to the new path;
		/// otherwise a new entry is added.
		/// </summary>
		public bool AddMovieToLibraryXML(string movieXmlFile) {
			if (String.IsNullOrEmpty(movieXmlFile)) {
				throw new ArgumentException("Movie Library DAL: The movie xml file is null.");
			}

			if (!File.Exists(movieXmlFile)) {
				throw new ArgumentException(String.Format("Movie Library DAL: The movie xml file {0} does not exits.", movieXmlFile));
			}

			// get movie name
			String movieName = String.Empty;
			// A file with no movie element returns false without touching the index.
			if (!GetMovieItem(movieXmlFile, ref movieName)) {
				return false;
			}


			bool ret = false;
			bool exceptionThrow = false;
			try {
				XElement movieItem = null;
				IEnumerable<XElement> movies = from c in m_rootElement.Descendants(MOVIE)
											   where String.Compare(GetValidStringValue(c, NAME), movieName, true) == 0
											   select c;
				bool existed = false;
				// Only the first matching entry is updated; for example, adding a file for "trip"
				// when "Trip" exists changes Trip's path.
				foreach (XElement movie in movies) {
					movie.Attribute(FULLPATH).Value = movieXmlFile;
					existed = true;
					ret = true;
					break;
				}

				if (!existed) {
					movieItem = new XElement(MOVIE, 
												  new XAttribute(NAME, movieName),
												  new XAttribute(FULLPATH, movieXmlFile)
												  );
					// New entries go first, so GetMovieAt(0) returns the movie added most
					// recently.
					m_rootElement.AddFirst(movieItem);
					ret = true;
				}
			}
			catch (Exception ex) {
                Trace.Error("Unable to save movie to library xml.", ex);
				exceptionThrow = true;
				throw;
			}
			finally {
				// The index is saved only when no exception occurred.
				if (!exceptionThrow) {
					m_rootElement.Save(m_libraryXmlFile);
				}
			}

			return ret;
		}

		/// <summary>
		/// Lists the full path from every movie entry in the given index file, in document order.
		/// </summary>
		private string[] GetMovieFiles(string movieLibraryXmlpath) {
			List<string> movieArray = new List<string>();
			XDocument xdoc = XDocument.Load(movieLibraryXmlpath);
			IEnumerable<XElement> movies = from c in xdoc.Descendants(MOVIE)
										   select c;
			foreach (XElement movie in movies) {
				string fullPathMovie = GetValidStringValue(movie, FULLPATH);
				movieArray.Add(fullPathMovie);
			}

			return movieArray.ToArray();
		}

		/// <summary>
		/// Reads the name from the first movie element in a movie file. Throws ArgumentException
		/// for a bad path and returns false when no movie element exists.
		/// </summary>
		private bool GetMovieItem(string movieXmlFile, ref string name) {
			if (String.IsNullOrEmpty(movieXmlFile)) {
				throw new ArgumentException("Movie Library DAL: The movie xml file is null.");
			}
			if (!File.Exists(movieXmlFile)) {
				throw new ArgumentException(String.Format("Movie Library DAL: The movie xml file {0} does not exits.", movieXmlFile));
			}

			XDocument xdoc = null;
			bool ret = false;
			try {
				xdoc = XDocument.Load(movieXmlFile);
				IEnumerable<XElement> movies = from c in xdoc.Descendants(MOVIE)
											   select c;
				foreach (XElement movie in movies) {
					name = GetValidStringValue(movie, NAME);
					ret = true;
					break;
				}
			}
            catch (Exception ex)
            {
                Trace.Error("Movie Library DAL: Unable to get movie name from movie xml {0}, {1}", movieXmlFile, ex);
				throw;
			}

			return ret;
		}

		/// <summary>
		/// Reads the summary of the first movie element without path checks. A thumbnail that fails
		/// to convert is logged and skipped, so the method still returns true.
		/// </summary>
		private bool GetMovieItem(string movieXmlFile, ref string name, ref Guid uniqueID, ref string fullPath, ref string description, ref TimeSpan duration,
								  ref BitmapSource thumbnail) {
			bool ret = false;
			XDocument xdoc = XDocument.Load(movieXmlFile);
			IEnumerable<XElement> movies = from c in xdoc.Descendants(MOVIE)
										   select c;
			foreach (XElement movie in movies) {
                uniqueID = ConvertToGuid(movie.Attribute(UNIQUEID).Value);
				fullPath = GetValidStringValue(movie, FULLPATH);
				name = GetValidStringValue(movie, NAME);
				description = GetValidStringValue(movie, DESCRIPTION);
				duration = GetValidTimeSpanValue(movie, DURATION);
				var thumbnailData = GetValidStringValue(movie, THUMBNAIL);
				try {
					thumbnail = SelfDefineConvert.ConvertStringToBitmapSource(thumbnailData);
				}
				catch (Exception ex) {
                    Trace.Error("Movie Library DAL: Error when loading thumbnail for movie {0}, {1}", movieXmlFile, ex);
				}

				ret = true;
				break;
			}

			return ret;
		}

		/// <summary>
		/// Loads a movie with thumbnails.
		/// </summary>
		public bool LoadMovie(string movieName, ref string movieTitle, ref string movieDirector, ref List<IMovieElement> videos, ref List<IMovieElement> musics, 
							  ref List<IMovieElement> graphics) {
			return LoadMovie(movieName, ref movieTitle, ref movieDirector, ref videos, ref musics, ref graphics, true);
		}

		/// <summary>
		/// Fills the three lists with elements rebuilt from the movie's file and sets title and
		/// director. The lists must not be null, because items are added to them and not replaced.
		/// Returns false when the name has no index entry, the file is missing or it holds no movie
		/// element.
		/// </summary>
		public bool LoadMovie(string movieName, ref string movieTitle, ref string movieDirector, ref List<IMovieElement> videos, ref List<IMovieElement> musics,
			ref List<IMovieElement> graphics, bool getThumbnail) {
			try {
				IEnumerable<XElement> movies = from c in m_rootElement.Descendants(MOVIE)
											   where String.Compare(GetValidStringValue(c, NAME), movieName, true) == 0
											   select c;
				string movieXmlFile = String.Empty;
				// The first entry whose name matches, ignoring case, wins.
				foreach (XElement movie in movies) {
					movieXmlFile = GetValidStringValue(movie, FULLPATH);

					break;
				}

				// With no match, the path stays empty, File.Exists returns false and the method
				// returns false.
				if (!File.Exists(movieXmlFile)) {
					return false;
				}

				XElement xdoc = XElement.Load(movieXmlFile);
				IEnumerable<XElement> movieElements = from c in xdoc.Descendants(MOVIE)
													 select c;
				if (movieElements == null || movieElements.Count() == 0) {
					return false;
				}


				// Title and director come from the first movie element only.
				movieTitle = GetValidStringValue(movieElements.ElementAt(0), TITLE);
				movieDirector = GetValidStringValue(movieElements.ElementAt(0), DIRECTOR);

				// Items are gathered from every movie element in the file, in document order, so
				// list order matches the order SaveMovie wrote them in.
				foreach (XElement element in movieElements.Descendants(ITEM)) {
					// A type string that fails to parse leaves the default enum value, and an item
					// whose type has no case below is skipped.
					Enum.TryParse(element.Attribute(TYPE).Value, out LibraryName type);
					string nodeName = GetValidStringValue(element, NAME);
					string btName = string.Empty;
					Guid uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
					string fullpath = GetValidStringValue(element, FULLPATH);
					TimeSpan startTime = GetValidTimeSpanValue(element, STARTTIME);
					TimeSpan stopTime = GetValidTimeSpanValue(element, STOPTIME);
					TimeSpan startTimeInFile = TimeSpan.Zero;
					TimeSpan stopTimeInFile = TimeSpan.Zero;
					BitmapSource thumbnail = null;
					switch (type) {
						case LibraryName.ClipMedia:
							startTimeInFile = GetValidTimeSpanValue(element, STARTTIMEINFILE);
							stopTimeInFile = GetValidTimeSpanValue(element, STOPTIMEINFILE);
							if (getThumbnail) {
                                // For the outro file the frame is taken at two seconds; for other
                                // clips it is taken at the clip's in-file start.
                                if (String.Compare(fullpath, Folders.GetMovieOutroFilePath(), true) == 0)
                                {
                                    thumbnail = Images.GetVideoThumbnail(fullpath, TimeSpan.FromSeconds(2));
                                }
                                else
                                {
                                    thumbnail = Images.GetVideoThumbnail(fullpath, startTimeInFile);
                                }
							}

							ClipElement clip = new ClipElement(uniqueID, thumbnail, LibraryName.ClipMedia, fullpath, startTimeInFile, stopTimeInFile,
															   nodeName, btName) {
															   	ReferenceStartTime = startTime, ReferenceStopTime = stopTime,
															   	Volume = GetValidVolumeValue(element, VOLUME),
															   	Fade = GetValidFadeValue(element, FADE)
															   };
							videos.Add(clip);
							break;
						case LibraryName.Photo:
							startTimeInFile = GetValidTimeSpanValue(element, STARTTIMEINFILE);
							stopTimeInFile = GetValidTimeSpanValue(element, STOPTIMEINFILE);
							if (getThumbnail) {
								thumbnail = Images.GetVideoThumbnail(fullpath, startTimeInFile);
							}

							PhotoElement photo = new PhotoElement(uniqueID, thumbnail, LibraryName.Photo, fullpath, startTimeInFile, stopTimeInFile,
																  nodeName, btName) {
																  	ReferenceStartTime = startTime, ReferenceStopTime = stopTime,
																  };
                            videos.Add(photo);
							break;
                        case LibraryName.Title:
						case LibraryName.Outro:
							// startTimeInFile is still zero here, so titles and outros take their
							// thumbnail from the first frame.
							if (getThumbnail) {
                                thumbnail = Images.GetVideoThumbnail(fullpath, startTimeInFile);
							}

                            // Title elements get an empty first id, and their start and stop times
                            // come from the reference times.
                            List<TextArea> areas = GetTextAreas(element);
                            TitleElement title = new TitleElement(Guid.Empty, uniqueID, thumbnail, type, startTime, stopTime, fullpath, nodeName, btName, areas) { ReferenceStartTime = startTime, ReferenceStopTime = stopTime };
							if (element.Attribute(CAPTUREDIMAGEPATH) != null) {
                                string capturedImage = GetValidStringValue(element, CAPTUREDIMAGEPATH);
								title.CapturedImagePath = capturedImage;
							}
							
							videos.Add(title);
							break;
						case LibraryName.BarbieTransition:
							// The transition id must be present; without it, the exception is
							// logged and rethrown.
							Guid transitionID = ConvertToGuid(element.Attribute(TRANSITIONID).Value);

							if (getThumbnail) {
								if (File.Exists(fullpath)) {
									Dictionary<Guid, BitmapSource> thumbnailDictionary =
										TransitionLibraryDAL.GetInstance().ThumbnailDictionary;
									// The thumbnail comes from the transition library's cache by
									// id, with the missing-file image for unknown ids or a missing
									// file.
									thumbnail = thumbnailDictionary.ContainsKey(transitionID)
													? thumbnailDictionary[transitionID]
													: Images.GetMissingFileThumbnail();
								}
								else {
									thumbnail = Images.GetMissingFileThumbnail();
								}
							}

                            IMovieElement transition = new TransitionElement(transitionID, uniqueID, thumbnail, LibraryName.BarbieTransition, stopTime - startTime, fullpath, nodeName, btName);
                            transition.ReferenceStartTime = startTime;
                            transition.ReferenceStopTime = stopTime;
							
							videos.Add(transition);
							break;
						case LibraryName.ClipMusic:
						case LibraryName.ThemeMusic:
							if (getThumbnail) {
								// Theme music and clip music each get the music library's shared
								// thumbnail; a missing file gets the missing-file image.
								thumbnail = File.Exists(fullpath)
												? MusicLibraryDAL.GetInstance().GetThumbnail(type == LibraryName.ThemeMusic)
												: Images.GetMissingFileThumbnail();
							}

							startTimeInFile = GetValidTimeSpanValue(element, STARTTIMEINFILE);
							stopTimeInFile = GetValidTimeSpanValue(element, STOPTIMEINFILE);
							
							SoundElement music = new SoundElement(uniqueID, thumbnail, type, fullpath, startTimeInFile, stopTimeInFile, nodeName, btName) { ReferenceStartTime = startTime, ReferenceStopTime = stopTime, Volume = GetValidVolumeValue(element, VOLUME), Fade = GetValidFadeValue(element, FADE) };
							musics.Add(music);
							break;
						case LibraryName.Graphic:
							Guid graphicID = ConvertToGuid(element.Attribute(GRAPHICID).Value);
							// The text type decides whether text areas are read at all; NotSupport
							// leaves graphicAreas null.
							TextSupportType textSupportType = ConvertIntToTextSupportType(GetValidIntValue(element, TEXTTYPE));
							if (getThumbnail) {
								if (File.Exists(fullpath)) {
									Dictionary<Guid, BitmapSource> thumbnailDictionary =
										GraphicLibraryDAL.GetInstance().ThumbnailDictionary;
									thumbnail = thumbnailDictionary.ContainsKey(graphicID)
													? thumbnailDictionary[graphicID]
													: Images.GetMissingFileThumbnail();
								}
								else {
									thumbnail = Images.GetMissingFileThumbnail();
								}
							}
							List<TextArea> graphicAreas = null;
							if (textSupportType != TextSupportType.NotSupport) {
								graphicAreas = GetTextAreas(element);
							}
							
							GraphicElement graphic = new GraphicElement(graphicID, uniqueID, thumbnail, LibraryName.Graphic, fullpath, nodeName,
																		btName, graphicAreas) {
																			TextType = textSupportType,
																			ReferenceStartTime = startTime,
																			ReferenceStopTime = stopTime,
																		};
							// Size, position, angle and captured image override defaults only when
							// their attributes exist, so files written without them still load.
							if (element.Attribute(GRAPHICSIZE) != null) {
								Size graphicSize = GetValidSizeValue(element, GRAPHICSIZE);
								graphic.Size = graphicSize;
							}

							if (element.Attribute(GRAPHICLOCATION) != null) {
								Point graphicPoint = GetValidPointValue(element, GRAPHICLOCATION);
								graphic.Position = graphicPoint;
							}

							if (element.Attribute(GRAPHICANGLE) != null) {
								double graphicAngle = GetValidDoubleValue(element, GRAPHICANGLE);
								graphic.Angle = graphicAngle;
							}

							if (element.Attribute(CAPTUREDIMAGEPATH) != null) {
								string capturedImage = GetValidStringValue(element, CAPTUREDIMAGEPATH);
								graphic.CapturedImagePath = capturedImage;
							}
							
							graphics.Add(graphic);
							break;
					}
				}
			}
			catch (Exception ex) {
                Trace.Error("Movie Library DAL: Error when load movie {0}. Error: {1}", movieName, ex);
				throw;
			}

			return true;
		}

		/// <summary>
		/// Removes the first index entry matching the name, ignoring case, saves the index, then
		/// deletes the movie file. Returns true without doing anything when the library file does
		/// not exist.
		/// </summary>
		public bool RemoveMovie(string movieName) {
			if (!File.Exists(m_libraryXmlFile)) {
				return true;
			}
			bool ret = false;

			IEnumerable<XElement> movies = from c in m_rootElement.Descendants(MOVIE)
			                               where String.Compare(GetValidStringValue(c, NAME), movieName, true) == 0
			                               select c;
			bool found = false;
			// Breaking right after Remove ends the enumeration at once; the index is saved before
			// the file is deleted.
			foreach (XElement movie in movies) {
				movie.Remove();
				m_rootElement.Save(m_libraryXmlFile);
				found = true;
				ret = true;
				break;
			}

			// An unknown name throws ApplicationException with the resource message, and no file
			// is deleted.
			if (!found) {
				throw new ApplicationException(String.Format(Properties.Resources.MSG_MovieNotExist, movieName));
			}

			// The file to delete is built from the given name in the library directory, not from
			// the entry's stored path.
			string movieFile = Path.Combine(Folders.GetMovieLibraryDirectory(), movieName + ".xml");
			try {
				if (File.Exists(movieFile)) {
					File.Delete(movieFile);
				}
			}
			catch (Exception ex) {
                Trace.Error("Movie Library DAL: Failed to delete movie xml.", ex);
				throw;
			}
			return ret;
		}

		/// <summary>
		/// Writes the in-memory index to the library file; failures are logged and rethrown.
		/// </summary>
		public void Save() {
			try {
				m_rootElement.Save(m_libraryXmlFile);
			}
			catch (Exception ex) {
				Trace.Error("Movie Library DAL: Error when save the movie library.", ex);
				throw;
			}
		}

		/// <summary>
		/// Enum name as text, the same form that LoadMovie parses back.
		/// </summary>
		private string ConvertLibraryTypeToString(LibraryName name) {
			return name.ToString();
		}

		private enum FadeMode {
			None,
			FadeIn,
			FadeOut,
			FadeInOut
		}

		/// <summary>
		/// Renames a movie: moves its file to the path for the new name, repoints and renames
		/// matching index entries, saves the index, then renames the movie element inside the moved
		/// file. Returns the new path, or an empty string on failure.
		/// </summary>
		public string RenameMovieXmlfile(string strfullpath, string strRename) {
			if (!File.Exists(m_libraryXmlFile)) {
				Trace.Error("Movie Library DAL: Error when rename movie, library xml does not exist.");
				throw new ApplicationException(Properties.Resources.MSG_MovieRenameFail);
			}
			if (!File.Exists(strfullpath)) {
				Trace.Error("Movie Library DAL: Error when rename movie, movie xml does not exist.");
				throw new ApplicationException(Properties.Resources.MSG_MovieRenameFail);
			}
			string result = string.Empty;
			// With no index in memory, the index is loaded from disk before it is searched.
			if (null == m_rootElement) {
				m_rootElement = XElement.Load(m_libraryXmlFile);
			}

			try {
					IEnumerable<XElement> movies = from c in m_rootElement.Descendants(MOVIE)
												   where String.Compare(GetValidStringValue(c, FULLPATH), strfullpath, true) == 0
												   select c;

					string movieNewPath = Folders.GetMovieXmlFile(strRename);
					// The query is lazy, so entries are matched by the old path when the loop
					// below runs; the move happens first, and a move failure leaves both the index
					// and the file unchanged.
					File.Move(strfullpath, movieNewPath);
					foreach (XElement movie in movies) {
						movie.SetAttributeValue(FULLPATH, movieNewPath);
						movie.SetAttributeValue(NAME, strRename);
					}
					// The index is saved before the movie file is rewritten, so a failure after
					// this point leaves the index already naming the new file.
					m_rootElement.Save(m_libraryXmlFile);

					XElement xdoc = XElement.Load(movieNewPath);
					IEnumerable<XElement> movieElements = from c in xdoc.Descendants(MOVIE)
														 select c;
					foreach (XElement movieElement in movieElements) {
						movieElement.SetAttributeValue(NAME, strRename);
					}
					xdoc.Save(movieNewPath);
					result = movieNewPath;
			}
			catch (Exception ex) {
					// Errors are logged and swallowed, and the caller sees an empty string rather
					// than an exception.
					Trace.Error("MovieLibraryDAL Error when Rename the item :{0}", ex);
			}
			return result;
		}

		

		/// <summary>
		/// Moves the source entry to sit right before the target entry in the index and saves, so
		/// GetMovieAt order changes. Returns false for empty names or on any error.
		/// </summary>
		public bool SwitchMusicItemToRootElement(string strSourceName, string strTargetName) {
			bool result = false;
			if (string.IsNullOrEmpty(strSourceName) || string.IsNullOrEmpty(strTargetName)) {
				return result;
			}

			try {
				XElement targetElement = null;
				XElement sourceElement = null;
				IEnumerable<XElement> sourceResults = from c in m_rootElement.Descendants(MOVIE)
													  where String.Compare(GetValidStringValue(c, NAME), strSourceName, true) == 0
													  select c;

				IEnumerable<XElement> targetResults = from c in m_rootElement.Descendants(MOVIE)
													  where String.Compare(GetValidStringValue(c, NAME), strTargetName, true) == 0
													  select c;

				// Each loop keeps the last matching entry, not the first.
				foreach (XElement movie in sourceResults) {
					sourceElement = movie;
				}
				foreach (XElement movie in targetResults) {
					targetElement = movie;
				}

				// The source already has a parent, so LINQ to XML inserts a copy before the
				// target, and Remove then drops the original. If either name was not found, a null
				// reference throws here and the method returns false.
				targetElement.AddBeforeSelf(sourceElement);
				sourceElement.Remove();

				m_rootElement.Save(m_libraryXmlFile);

				result = true;
			}
			catch (Exception ex) {
				Trace.Error("MovieLibraryDAL: failed to switch movie item  At SwitchMusicItemToRootElement",ex);
			}
			return result;
		}
	}
}
