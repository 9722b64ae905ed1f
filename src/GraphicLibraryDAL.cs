/*
 * Reads and writes an XML library of graphic effect items, with one "effect" element per item, and
 * caches their thumbnail images. The shared instance loads the document-folder library file into
 * m_rootElement when it is built. If that file's version is outdated, it first merges flagged
 * content from the default library. ReLoadDefaultGraphicLibrary can point m_rootElement at the
 * default library file instead. The read methods index m_rootElement, while add, switch and rename
 * work on a second tree, m_clipelement, which is loaded lazily from the document-folder file and
 * saved after each change. When both trees come from the same path, m_rootElement is made to
 * reference that same tree so reads see the edits.
 */
namespace Calvirel.BrabeLor.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Utils;
    using Models;
    using System.IO;
    using System.Windows.Media.Imaging;
    
    /// <summary>
    /// Data Access Layer for Graphic library XML file.
    /// </summary>

    public class GraphicLibraryDAL : LibraryXML
    {
        #region Field
        /// <summary>
        /// Element name for each library item. The constructor also stores it as
        /// m_collectionElementName, so lookups by either name reach the same elements.
        /// </summary>
        private const string EFFECT = "effect";
        private const string FILENAME = "filename";
        private const string LOCATION = "location";
        private const string SIZE = "size";
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static GraphicLibraryDAL m_dal;
        /// <summary>
        /// Thumbnail images keyed by item unique ID, filled by both GetLibraryItemAt and
        /// ThumbnailDictionary. The first image added for a Guid is kept and is never replaced.
        /// </summary>
        private Dictionary<Guid, BitmapSource> m_thumbnailMap = new Dictionary<Guid, BitmapSource>();
        /// <summary>
        /// Set only after ThumbnailDictionary has walked every element without an exception. While
        /// it is false, each get scans again.
        /// </summary>
        private bool m_thumbnailsLoaded;
        #endregion

        #region Get instance

        /// <summary>
        /// Gets the instance of the GraphicLibraryDAL
        /// </summary>
        /// <returns></returns>
        public static GraphicLibraryDAL GetInstance()
        {
            // The constructor loads, and may upgrade and save, the library file, so that work
            // happens on the first call. If it rethrows, the exception reaches this caller and
            // m_dal stays null for the next attempt.
            if (m_dal == null)
            {
                m_dal = new GraphicLibraryDAL();
            }

            return m_dal;
        }

        #endregion
        /// <summary>
        /// Converts the WPF bitmap to a System.Drawing image and writes it to the thumbnail path
        /// built from the item name. The using block disposes the image once it is saved, and the
        /// path is returned so it can be stored on the item element.
        /// </summary>
        public string SaveGraphicLibraryItemThumbnail(BitmapSource bitmapSource, string itemName)
        {
            using (System.Drawing.Image image = SelfDefineConvert.ConvertBitmapSourceToImage(bitmapSource))
            {
                image.Save(Folders.CreatGraphicLibraryThumbNailPath(itemName));
            }
            return Folders.CreatGraphicLibraryThumbNailPath(itemName);
        }

        #region Public Functions

        /// <summary>
        /// Points the read tree at the default library file instead of the document-folder copy.
        /// Afterwards m_libraryXmlFile no longer equals the document path, so later lazy loads of
        /// m_clipelement leave m_rootElement alone, and AddItem saves into the default file. A
        /// missing file gives a new empty document, an outdated version swaps in an empty document,
        /// and a load error is logged and rethrown with the old tree still in place.
        /// </summary>
        public void ReLoadDefaultGraphicLibrary()
        {
            m_libraryXmlFile = Folders.GetGraphicLibraryXMLFile();
            // the document library is loaded again by the next add, switch or rename.
            m_clipelement = null;

            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Graphic Library default library xml file not be found");
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                XElement rootElement = XElement.Load(m_libraryXmlFile);
                // Empties the old tree before replacing it, so any remaining reference to that old
                // XElement sees no children.
                m_rootElement.RemoveAll();
                m_rootElement = rootElement;
                // Only a version attribute that is present is checked; a file without one is kept
                // exactly as loaded.
                var attVersion = m_rootElement.Attribute(VERSION);
                if (null != attVersion)
                {
                    if (IsUpdateNeeded(attVersion.Value))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)attVersion);
                        m_rootElement = CreateXMLDoc();
                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.Warning("Graphic Library DAL: Error reloading  graphic library xml file.", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies updated content from the default library into the given tree. Each effect there
        /// whose optional UPDATE value is 1 supplies its first TEXTAREA child. Every effect in
        /// rootElement with the same UNIQUEID, compared case-insensitively, has all its child nodes
        /// replaced by that element. Because the source element already has a parent, LINQ to XML
        /// adds a copy, so each matched target gets its own clone. Attributes of the target are
        /// left as they were.
        /// </summary>
        private void MergeUpdate(XElement rootElement)
        {
            var sourceLibraryFile = Folders.GetGraphicLibraryXMLFile();
            var doc = XElement.Load(sourceLibraryFile);
            var updateElements = doc.Descendants(EFFECT).Where(c => GetOptionalValidDoubleValue(c, UPDATE) == 1);
            foreach (var item in updateElements)
            {
                var contentValue = item.Elements(TEXTAREA).ElementAt(0);
                var selectedUpdateObjects = rootElement.Descendants(EFFECT).Where(m => string.Compare(m.Attribute(UNIQUEID).Value, item.Attribute(UNIQUEID).Value, true) == 0);
                foreach (var update in selectedUpdateObjects)
                {
                    update.ReplaceNodes(contentValue);
                }
            }
        }

        /// <summary>
        /// Returns true when the document-folder library file was absent or was deleted. Returns
        /// false when File.Delete threw; that failure is logged and not rethrown.
        /// </summary>
        public bool DeleteGraphicLibraryXmlFileAtDocument()
        {
            var delete = false;
            if (File.Exists(Folders.GetGraphicLibraryXMLfileAtDocument()))
            {
                try
                {
                    File.Delete(Folders.GetGraphicLibraryXMLfileAtDocument());
                    delete = true;
                }
                catch (System.Exception ex)
                {
                    Trace.Warning("the file {0}  can not be delete : ", ex);
                    delete = false;
                }
            }
            else
                delete = true;

            return delete;
        }
        #endregion

        #region Ctor

        /// <summary>
        /// A missing file gives an empty document from CreateXMLDoc without saving. A file with a
        /// non-empty version that needs updating keeps its items, has flagged items merged from the
        /// default library, takes the current assembly version and is saved back at once. Load or
        /// save errors are logged and rethrown. Being public, the constructor can also make
        /// instances apart from the shared one, each with its own trees and thumbnail cache.
        /// </summary>
        public GraphicLibraryDAL()
        {
            m_collectionElementName = EFFECT;
            m_libraryXmlFile = Folders.GetGraphicLibraryXMLfileAtDocument();
            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Graphic Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                m_rootElement = XElement.Load(m_libraryXmlFile);
                var attVersion = m_rootElement.Attribute(VERSION);
                if (null != attVersion && !string.IsNullOrEmpty(attVersion.Value))
                {
                    if (IsUpdateNeeded(attVersion.Value))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)attVersion);
                        MergeUpdate(m_rootElement);
                        attVersion.SetValue(AssemblyVersion); //update version
                        m_rootElement.Save(m_libraryXmlFile);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.Warning("Graphic Library DAL: Error loading library xml file.", ex);
                throw;
            }
        }

        #endregion

        #region Get & Set
        /// <summary>
        /// Reads the item at a zero-based position among all effect descendants in document order
        /// and writes its fields to the ref arguments; the thumbnail comes back as the stored path
        /// string. Returns false for a null root or an index outside 0 to count-1, leaving the
        /// arguments untouched. For example, with 3 items index 2 reads the last one and index 3
        /// returns false.
        /// </summary>
        public bool GetLibraryItemAtDocument(int index,
                                  ref Guid uniqueID,
                                  ref string name,
                                  ref string description,
                                  ref string fullPath,
                                  ref string filename,
                                  ref string thumbnailpath,
                                  ref TimeSpan duration,
                                  ref int textType,
                                  ref List<TextArea> supportedAreas,
                                  ref SourceType sourceType,
                                  ref GraphicLocation location,
                                  ref int size)
        {
            if (null == m_rootElement)
            {
                return false;
            }

            bool result = false;

            try
            {
                // Count and ElementAt each walk this query, so the tree is enumerated twice per
                // call.
                var elements = from c in m_rootElement.Descendants(m_collectionElementName) select c;
                int count = elements.Count();
                if (index >= 0 && count > index)
                {
                    var element = elements.ElementAt(index);

                    // A missing UNIQUEID attribute throws here; the catch logs the error and
                    // rethrows it.
                    uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                    name = GetValidStringValue(element, NAME);
                    description = GetValidStringValue(element, DESCRIPTION);
                    filename = GetValidStringValue(element, FILENAME);
                    // Only the file name is stored; the full path is rebuilt from it on every
                    // read.
                    fullPath = Folders.GetGraphicFilePath(filename);
                    duration = GetValidTimeSpanValue(element, DURATION);
                    textType = GetValidIntValue(element, TEXTTYPE);
                    sourceType = ConvertIntToSourceType(GetValidIntValue(element, SOURCETYPE));
                    location = ConvertIntToGraphicLocation(GetValidIntValue(element, LOCATION));
                    size = GetValidIntValue(element, SIZE);

                    thumbnailpath = GetValidStringValue(element, THUMBNAILPATH);

                    // When the graphic file is missing the method returns false, but every ref
                    // argument above already holds this item's values.
                    if (!File.Exists(fullPath))
                    {
                        Trace.Warning("GraphicItem library loaded warning: lost the file {0} ", fullPath);
                        return false;
                    }

                    // supportedAreas is assigned only for a positive text type; otherwise the
                    // caller's list is left as it was passed.
                    if (textType > 0)
                    {
                        supportedAreas = GetTextAreas(element);
                    }

                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                Trace.Error("Graphic Library  DAL: Error when getting clip from the library.", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Works like GetLibraryItemAtDocument, but returns a decoded thumbnail image instead of a
        /// path and does not check that the graphic file exists.
        /// </summary>
        public bool GetLibraryItemAt(int index,
                                  ref Guid uniqueID,
                                  ref string name,
                                  ref string description,
                                  ref string fullPath,
                                  ref string filename,
                                  ref BitmapSource thumbNail,
                                  ref TimeSpan duration,
                                  ref int textType,
                                  ref List<TextArea> supportedAreas,
                                  ref SourceType sourceType,
                                  ref GraphicLocation location,
                                  ref int size)
        {
            if (null == m_rootElement)
            {
                return false;
            }

            bool result = false;

            try
            {
                var elements = from c in m_rootElement.Descendants(m_collectionElementName) select c;
                int count = elements.Count();
                if (index >= 0 && count > index)
                {
                    var element = elements.ElementAt(index);
                    
                    uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                    name = GetValidStringValue(element, NAME);
                    description = GetValidStringValue(element, DESCRIPTION);
                    filename = GetValidStringValue(element, FILENAME);
                    fullPath = Folders.GetGraphicFilePath(filename);
                    duration = GetValidTimeSpanValue(element, DURATION);
                    textType = GetValidIntValue(element, TEXTTYPE);
                    sourceType = ConvertIntToSourceType(GetValidIntValue(element, SOURCETYPE));
                    location = ConvertIntToGraphicLocation(GetValidIntValue(element, LOCATION));
                    size = GetValidIntValue(element, SIZE);

                    // The cache may already hold an image that ThumbnailDictionary loaded from the
                    // thumbnail path; that image is returned instead of decoding the attribute
                    // string.
                    if (m_thumbnailMap.ContainsKey(uniqueID))
                    {
                        thumbNail = m_thumbnailMap[uniqueID];
                    }
                    else
                    {
                        var thumbnailValueString = GetValidStringValue(element, THUMBNAIL);
                        // An empty thumbnail string yields null and is not cached, so the
                        // attribute is read again on the next call.
                        if (string.IsNullOrEmpty(thumbnailValueString))
                            thumbNail = null;
                        else
                        {
                            thumbNail = SelfDefineConvert.ConvertStringToBitmapSource(thumbnailValueString);
                            if (!m_thumbnailMap.ContainsKey(uniqueID))
                            { m_thumbnailMap.Add(uniqueID, thumbNail); }
                        }
                    }
                    
                    if (textType > 0)
                    {
                        supportedAreas = GetTextAreas(element);
                    }

                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                Trace.Error("Graphic Library  DAL: Error when getting clip from the library.", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Appends a short item to m_rootElement with only ID, name, file name, description,
        /// duration, text type and a thumbnail encoded as a string. Source type, location, size and
        /// thumbnail path are not written. Returns false without saving when the root is null.
        /// </summary>
        public bool AddItem(
            Guid guid,
            string name,
            string description,
            string fullPath,
            BitmapSource thumbNail,
            TimeSpan duration,
            int textType
            )
        {
            if (m_rootElement == null)
            {
                return false;
            }

            bool result = false;

            try 
            { 
                // Strips the directory, so "clips\intro.png" is stored as "intro.png".
                var filename = Path.GetFileName(fullPath);

                // A null name or description makes the XAttribute constructor throw
                // ArgumentNullException, which is logged and rethrown.
                XElement itemElement = new XElement(
                    
                    m_collectionElementName,
                    new XAttribute(UNIQUEID,guid.ToString()),
                    new XAttribute(NAME, name),
                    new XAttribute(FILENAME, filename),
                    new XAttribute(DESCRIPTION, description),
                    new XAttribute(DURATION, duration.ToString()),
                    new XAttribute(TEXTTYPE, textType),
                    new XAttribute(THUMBNAIL, SelfDefineConvert.ConvertBitmapSourceToString(thumbNail)));

                m_rootElement.Add(itemElement);
                result = true;
              
            }
            catch (System.Exception ex)
            {
                Trace.Error("Graphic Library DAL: Error when adding to library.", ex);
                throw;
            }
            finally
            {
                // Runs even when building the element threw, so the file is rewritten from the
                // current tree in every case. The target is m_libraryXmlFile, which after
                // ReLoadDefaultGraphicLibrary is the default library file.
                m_rootElement.Save(m_libraryXmlFile);
            }

            return result;
        }
        #endregion

        #region Bitmap sources for images
        /// <summary>
        /// Returns the cache itself, not a copy, so the caller and later GetLibraryItemAt calls see
        /// each other's changes. The first successful get loads an image for every effect whose
        /// THUMBNAILPATH names an existing file. Missing or empty paths add nothing, and entries
        /// already present are kept.
        /// </summary>
        public Dictionary<Guid, BitmapSource> ThumbnailDictionary
        {
            get
            {
                if (m_thumbnailsLoaded)
                {
                    return m_thumbnailMap;
                }
                try
                {
                    var elements = from c in m_rootElement.Descendants(m_collectionElementName) select c;
                    foreach (var element in elements)
                    {
                        Guid uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                        var thumbnailpath = GetValidStringValue(element, THUMBNAILPATH);
                        BitmapSource thumbNail = null;
                        if (!File.Exists(thumbnailpath))
                        {
                            thumbNail = null;
                        }
                        else
                        {
                            thumbNail = Images.GetImageThumbnail(thumbnailpath);
                            if (!m_thumbnailMap.ContainsKey(uniqueID))
                            { m_thumbnailMap.Add(uniqueID, thumbNail); }
                        }
                    }
                    m_thumbnailsLoaded = true;
                }
                catch (Exception ex)
                {
                    Trace.Error("Graphic Library DAL: Error when load thumbnails.", ex);
                }

                return m_thumbnailMap;
            }   
        }
        #endregion

        /// <summary>
        /// Adds a full item to the document-folder library and saves it. On first use, or after
        /// ReLoadDefaultGraphicLibrary cleared m_clipelement, the tree is loaded from the document
        /// file or created empty if the file is absent. An outdated version is replaced by an empty
        /// document, so the following save leaves only the newly added items in the file. Errors
        /// are logged and give false instead of being rethrown.
        /// </summary>
        public bool AddGraphicItemToRootElement(GraphicItem item)
        {
            if (string.IsNullOrEmpty (item.UniqueID.ToString() ) )
            { return false; }

            bool result = false;
            if (null == m_clipelement)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetGraphicLibraryXMLfileAtDocument();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    var attVersion = m_clipelement.Attribute(VERSION);
                    if (null != attVersion)
                    {
                        if (IsUpdateNeeded(attVersion.Value))
                        {
                            Trace.Warning("the version of graphic library Xml file  {0}  is incorrect.", (string)attVersion);
                            m_clipelement = CreateXMLDoc();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.Error("GraphicLibraryDAL : Load xml file failed At AddGraphicItemToRootElement", ex);
                    return result;
                }
                // When reads and edits use the same file, m_rootElement is repointed to this tree
                // so GetLibraryItemAt indexes the added items; otherwise the two trees go separate
                // ways.
                if (m_libraryXmlFile == m_clipelementXmlFile)
                {
                    m_rootElement = m_clipelement;
                }
            }

            try
            {

                // The thumbnail file is written before the element is built, so if a later step
                // fails the image stays on disk with no entry for it.
                var thumbnailFile = SaveGraphicLibraryItemThumbnail(item.ThumbNail, item.Name);
                

                // Duration is stored as StopTime minus StartTime, and text type, source type and
                // location are stored as integers. The image is referenced by THUMBNAILPATH rather
                // than inlined as AddItem does.
                XElement xelement = new XElement(EFFECT,
                                    new XAttribute(UNIQUEID, item.UniqueID.ToString()),
                                    new XAttribute(NAME, item.Name),
                                    new XAttribute(DESCRIPTION, item.Description),
                                    new XAttribute(FILENAME, item.Filename),
                                    new XAttribute (DURATION, (item.StopTime-item.StartTime ).ToString () ),
                                    new XAttribute(TEXTTYPE, Convert.ToInt32(item.TextType)),
                                    new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType)),
                                    new XAttribute(LOCATION, ConvertGraphicLocationToInt(item.Location)),
                                    new XAttribute(SIZE, item.Size.ToString()),
                                    new XAttribute(THUMBNAILPATH, thumbnailFile));
                if (null != item.SupportedAreas && item.SupportedAreas.Count > 0)
                {
                    SaveTextAreas(xelement, item.SupportedAreas);
                }

                m_clipelement.Add(xelement);
                m_clipelement.Save(m_clipelementXmlFile);
                result = true;
            }
            catch (System.Exception ex)
            {
                Trace.Error("GraphiclibraryDAL : failed to add graphic item At AddGraphicItemToRootElement", ex);
            }

            return result; 
        }
        /// <summary>
        /// Moves the source item to sit just before the target item among the effects of
        /// m_clipelement and saves the file. For example, with order A, B, C, switching C onto A
        /// gives C, A, B, and switching A onto C gives B, A, C. IDs are compared case-sensitively.
        /// </summary>
        public bool SwitchGraphicItemToRootElement(string strSourceUid, string strTargetUid)
        {
            bool result = false;
            if (string.IsNullOrEmpty(strSourceUid) || string.IsNullOrEmpty(strTargetUid))
            { return result; }

           
            // Same lazy load and repointing of m_rootElement as in AddGraphicItemToRootElement; a
            // load failure returns false before anything changes.
            if (null == m_clipelement)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetGraphicLibraryXMLfileAtDocument();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    var attVersion = m_clipelement.Attribute(VERSION);
                    if (null != attVersion)
                    {
                        if (IsUpdateNeeded(attVersion.Value))
                        {
                            Trace.Warning("the version of graphic library Xml file  {0}  is incorrect.", (string)attVersion);
                            m_clipelement = CreateXMLDoc();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.Error("GraphicLibraryDAL : Load xml file failed At SwitchGraphicItemToRootElement ", ex);
                    return result;
                }
                if (m_libraryXmlFile == m_clipelementXmlFile)
                {
                    m_rootElement = m_clipelement;
                }
            }

            try
            {
                XElement xelementSource = null, xelementTarget = null;
                // Uses Elements, so only effects directly under the root count here, unlike the
                // Descendants queries elsewhere.
                var allXElements = from c in m_clipelement.Elements(EFFECT) select c;
                foreach (var xelement in allXElements)
                {
                    if (xelement.Attribute(UNIQUEID).Value == strSourceUid)
                    { xelementSource = xelement; }
                    if (xelement.Attribute(UNIQUEID).Value == strTargetUid)
                    { xelementTarget = xelement; }

                    if (null!= xelementSource&& null != xelementTarget)
                    { break; }
                }

                // Because xelementSource still has a parent, AddBeforeSelf inserts a copy, and the
                // Remove then deletes the original, which together move the item. If either ID was
                // not found, a null reference throws here, is logged, and false is returned
                // without saving.
                xelementTarget.AddBeforeSelf(xelementSource);
                xelementSource.Remove();
                m_clipelement.Save(m_clipelementXmlFile);
                result = true;
            }
            catch (System.Exception ex)
            {
                Trace.Error("GraphicLibraryDAL:  fail to Switch graphic item At SwitchGraphicItemToRootEelement : ", ex);
            }
            

            return result;
           

        }
        /// <summary>
        /// Renames the first effect whose ID and current name both match exactly. All three strings
        /// must be non-empty. The tree is saved whether or not a match was found, and the result is
        /// true only on a match.
        /// </summary>
        public bool Rename(string guid, string name, string newName)
        {
            bool result = false;

            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(newName))
            { return result; }

            // Same lazy load as the add and switch methods, so the first of the three edit methods
            // called loads the tree for all of them.
            if (null == m_clipelement)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetGraphicLibraryXMLfileAtDocument();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    var attVersion = m_clipelement.Attribute(VERSION);
                    if (null != attVersion)
                    {
                        if (IsUpdateNeeded(attVersion.Value))
                        {
                            Trace.Warning("the version of graphic library Xml file  {0}  is incorrect.", (string)attVersion);
                            m_clipelement = CreateXMLDoc();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.Error("GraphicLibraryDAL : Load xml file failed as Rename GraphicItem ", ex);
                    return result;
                }
                if (m_libraryXmlFile == m_clipelementXmlFile)
                {
                    m_rootElement = m_clipelement;
                }
            }

            try
            {

                var currentElements = from c in m_clipelement.Descendants(EFFECT) select c;
                foreach (var currentElement in currentElements)
                {
                    // An effect without a NAME attribute throws here, which ends the search; the
                    // error is logged and false returned without saving.
                    if (currentElement.Attribute(UNIQUEID).Value == guid && currentElement.Attribute(NAME).Value == name)
                    {
                        currentElement.SetAttributeValue(NAME, newName);
                        result = true;
                        break;
                    }
                }
                m_clipelement.Save(m_clipelementXmlFile);
            }
            catch (System.Exception ex)
            {
                Trace.Error("GraphicLibraryDAL :  failed to rename graphic item  at Rename GraphicItem ", ex);
            }

            return result;
        }
    }
}
