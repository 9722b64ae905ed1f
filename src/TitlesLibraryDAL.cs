/*
 * Keeps the title library as an XML tree of clip elements and reads, appends and removes them.
 * GetLibraryItemAt decodes each stored thumbnail string into a bitmap and resolves each stored
 * path through Folders. The constructor loads the title library file into m_rootElement, which the
 * reading, adding, removing and saving methods share. AddTitleItemToRootElement works on a
 * separate clip library file, loaded lazily into the inherited m_clipelement. There it inserts a
 * nested clip, item and textareas structure whose thumbnail SaveClipLibraryItemThumbNail writes to
 * its own image file.
 */
namespace Calvirel.BrabeLor.DAL
{
    using Calvirel.BrabeLor.Models;
    using Calvirel.BrabeLor.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    using System.Drawing;

    /// <summary>
    /// Title Library Data Access Layer
    /// </summary>
    public class TitlesLibraryDAL : LibraryXML
    {
        /// <summary>
        /// Besides the title library entries, this name also wraps each entry written to the clip
        /// library, carrying a type attribute of title or credit.
        /// </summary>
        private const string CLIP = "clip"; //use for Title base
        private const string TITLE = "title"; //use for clipLibraryManager
        private const string CREDIT = "credit";//use for credit base
        private const string ITEM = "item";
        private const string TEXTAREAS = "textareas";

        private static TitlesLibraryDAL m_dal;
        /// <summary>
        /// Creates the shared instance on the first call and returns it afterwards; if the
        /// constructor throws, m_dal stays null, so the next call tries to load again.
        /// </summary>
        public static TitlesLibraryDAL GetInstance()
        {
            if (m_dal == null)
            {
                m_dal = new TitlesLibraryDAL();
            }
            return m_dal;
        }

        #region Constructor

        public TitlesLibraryDAL()
        {
            m_collectionElementName = CLIP;
            m_libraryXmlFile = Folders.GetTitleLibraryXMLFile();
            // Without the file, the tree comes from CreateXMLDoc and the constructor returns
            // without reading anything.
            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Title Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                // A load failure is logged and rethrown as an ApplicationException carrying a
                // resource message.
                m_rootElement = XElement.Load(m_libraryXmlFile);
                XAttribute version = m_rootElement.Attribute(VERSION);
                if ((version != null) && (IsUpdateNeeded(version.Value)))
                {
                    Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)version);
                    m_rootElement = CreateXMLDoc();
                }
            }
            catch (Exception exp)
            {
                Trace.Warning("Title Library DAL: Error loading library xml file.", exp);
                m_rootElement = CreateXMLDoc();
                throw new ApplicationException(Properties.Resources.MSG_TitleLoadFail);
            }
        }
        /// <summary>
        /// Always false, so loaded title and clip library trees are never replaced because of their
        /// version.
        /// </summary>
        protected override bool IsUpdateNeeded(string version)
        {
            return false;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Fills the ref arguments from the index-th clip element, counted zero-based in document
        /// order with nested ones included, and returns true. A negative or too-large index returns
        /// false with the arguments untouched, and any read error is logged and rethrown.
        /// </summary>
        public bool GetLibraryItemAt(int index, ref Guid uniqueID, ref string name, ref string fullPath, ref BitmapSource thumbNail, ref TimeSpan duration, ref List<TextArea> supportedAreas, ref LibraryName type, ref SourceType sourceType)
        {
            if (m_rootElement == null)
            {
                return false;
            }

            bool res = false;
            try
            {
                IEnumerable<XElement> clipElems = from c in m_rootElement.Descendants(CLIP)
                                                  select c;

                int totalCount = clipElems.Count();
                if ((index >= 0) && (totalCount > index))
                {
                    XElement clipElem = clipElems.ElementAt(index);
                    uniqueID = ConvertToGuid(clipElem.Attribute(UNIQUEID).Value);
                    name = GetValidStringValue(clipElem, NAME);
                    fullPath = GetValidStringValue(clipElem, FULLPATH);
                    // The stored attribute text is passed through Folders.GetTitleFilePath, so
                    // callers receive the resolved path.
                    fullPath = Folders.GetTitleFilePath(fullPath);
                    duration = GetValidTimeSpanValue(clipElem, DURATION);

                    string thumbNailData = GetValidStringValue(clipElem, THUMBNAIL);
                    // A null or empty thumbnail string yields a null bitmap instead of attempting
                    // a decode.
                    if (string.IsNullOrEmpty(thumbNailData))
                    {
                        thumbNail = null;
                    }
                    else
                    {
                        thumbNail = SelfDefineConvert.ConvertStringToBitmapSource(thumbNailData);
                    }
                    type = ConvertStringToLibraryName(GetValidStringValue(clipElem, TYPE));
                    supportedAreas = GetTextAreas(clipElem);
                    sourceType = ConvertIntToSourceType(GetValidIntValue(clipElem, SOURCETYPE));
                    res = true;
                }
            }
            catch (Exception exp)
            {
                Trace.Error("Title Library DAL: Error when getting clip from the library.", exp);
                throw;
            }
            return res;
        }

        /// <summary>
        /// Appends a clip element at the end of the tree, so it gets the highest index in
        /// GetLibraryItemAt. The duration is stored as TimeSpan text and the thumbnail as the
        /// string from ConvertBitmapSourceToString.
        /// </summary>
        public bool AddItem(Guid guid, string name, string fullPath, BitmapSource thumbNail, TimeSpan duration)
        {
            bool bRes = false;
            try
            {
                string thumbNailData = SelfDefineConvert.ConvertBitmapSourceToString(thumbNail);
                XElement clipElem = new XElement(CLIP,
                        new XAttribute(UNIQUEID, guid.ToString()),
                        new XAttribute(NAME, name),
                        new XAttribute(FULLPATH, fullPath),
                        new XAttribute(DURATION, duration.ToString()),
                        new XAttribute(THUMBNAIL, thumbNailData)
                     );
                m_rootElement.Add(clipElem);
                bRes = true;
            }
            catch (Exception exp)
            {
                Trace.Error("Title Library DAL: Error when adding clip to library.", exp);
                throw;
            }
            finally
            {
                // The save runs in finally, so the file is written even when building the element
                // failed; the original exception is then rethrown unless the save itself throws.
                m_rootElement.Save(m_libraryXmlFile);
            }
            return bRes;
        }

        /// <summary>
        /// Remove the clip from library.
        /// </summary>
        /// <param name="guid"></param>
        public bool RemoveClip(string guid)
        {
            bool bRes = false;
            try
            {
                // The unique ID match ignores case, and only the first match is removed; the break
                // ends enumeration of the lazy query right after the tree changes. The file is
                // saved only when something was removed.
                IEnumerable<XElement> clipElems = from c in m_rootElement.Descendants(CLIP)
                                                  where string.Compare(GetValidStringValue(c, UNIQUEID), guid, true) == 0
                                                  select c;

                foreach (XElement clipElem in clipElems)
                {
                    clipElem.Remove();
                    bRes = true;
                    break;
                }
            }
            catch (Exception exp)
            {
                Trace.Error("Title Library DAL: Error when removing clip from library.", exp);
                throw;
            }
            finally
            {
                if (m_rootElement != null)
                {
                    if (bRes)
                    {
                        m_rootElement.Save(m_libraryXmlFile);
                    }
                }
            }
            return bRes;
        }

        public void Save()
        {
            try
            {
                // Writes the whole title tree to m_libraryXmlFile; errors are logged and rethrown.
                m_rootElement.Save(m_libraryXmlFile);
            }
            catch (Exception exp)
            {
                Trace.Error("Title Library DAL: Error when save the clip library.", exp);
                throw;
            }
        }

        public void UpdateTitle(string guid, DateTime lastModifiedTime, BitmapSource thumbNail, TimeSpan duration)
        {
            // not supported.
            throw new NotSupportedException("Update Title not supported.");
        }

        /// <summary>
        /// Moves the item at guid before the item with the guid after
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="guidAfter"></param>
        public void Move(string guid, string guidAfter)
        {
            throw new NotSupportedException("This method is not supported right now.");
        }

        /// <summary>
        /// Renames the item with the guid and name
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="newName"></param>
        public bool Rename(string guid, string name, string newName)
        {
            throw new NotSupportedException("This method is not supported right now.");
        }

        /// <summary>
        /// Adds a title or credit entry to the clip library file, not the title library, and
        /// returns false for a null item or any load, thumbnail or save failure; this method never
        /// assigns m_rootElement.
        /// </summary>
        public Boolean AddTitleItemToRootElement(ILibraryItem item)
        {
            Boolean result = false;
            m_clipelementXmlFile = Folders.GetClipLibraryXMLFile();
            string clipType = TITLE;
            if (item == null)
            {
                return result;
            }
            // The clip library is loaded only on first use and kept in m_clipelement for later
            // calls; a missing file gives a new document.
            if (m_clipelement == null)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetClipLibraryXMLFile();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    XAttribute version = m_clipelement.Attribute(VERSION);
                    if ((version != null) && (IsUpdateNeeded(version.Value)))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)version);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception exp)
                {
                    Trace.Error("TilteLibraryDAL : failed to laod the xml file At AddTitleItemToRootElement", exp);
                    return result;
                }
            }

            try
            {
                // An item that is not a TitleItem gives null here, so the member access below
                // throws into the catch and the method returns false.
                TitleItem titleItem = item as TitleItem;
                // The thumbnail image file is written before the XML, so it stays on disk if a
                // later step fails.
                string thumbNailPath = SaveClipLibraryItemThumbNail(titleItem.ThumbNail, titleItem.Name);
                if (titleItem.LibraryType == LibraryName.CREDIT)
                {
                    clipType = CREDIT;
                }
                // Produces a clip element with its type attribute, holding one item element with
                // the attributes, which holds a textareas element. The type switches to credit for
                // credit items, and the duration attribute is the text of StopTime minus
                // StartTime.
                XElement newClip = new XElement(CLIP, new XAttribute(TYPE, clipType));
                XElement newItem = new XElement(ITEM,
                        new XAttribute(UNIQUEID, titleItem.UniqueID.ToString()),
                        new XAttribute(NAME, titleItem.Name),
                        new XAttribute(FULLPATH, titleItem.FullPath),
                        new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType)),
                        new XAttribute(DURATION, (titleItem.StopTime - titleItem.StartTime).ToString()),
                        new XAttribute(THUMBNAILPATH, thumbNailPath)
                     );
                XElement textAreas = new XElement(TEXTAREAS);
                SaveTextAreas(textAreas, titleItem.SupportedAreas);
                newItem.Add(textAreas);
                newClip.Add(newItem);

                // Inserting first places the newest entry at the top of the clip library, which is
                // saved at once.
                m_clipelement.AddFirst(newClip);
                m_clipelement.Save(m_clipelementXmlFile);
                result = true;
            }
            catch (Exception ex)
            {
                Trace.Error("ClipLibrary fail to Add the TitleItem to Xml Element,Error : ", ex);
            }

            return result;
        }

        /// <summary>
        /// Converts the bitmap to a System.Drawing image and saves it to a path Folders builds from
        /// itemName, then returns that path. The using block disposes the image, and any conversion
        /// or save error reaches the caller.
        /// </summary>
        public string SaveClipLibraryItemThumbNail(BitmapSource itemThumbNailSource, string itemName)
        {
            string thumbnailPath;
            using (System.Drawing.Image image = SelfDefineConvert.ConvertBitmapSourceToImage(itemThumbNailSource))
            {
                thumbnailPath = Folders.CreatClipLibraryThumbNailPath(itemName);
                image.Save(thumbnailPath);
            }
            return thumbnailPath;
        }

        #endregion
    }
}
