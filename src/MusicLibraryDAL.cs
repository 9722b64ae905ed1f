/*
 * Keeps the music library as an XML tree of music elements, each holding a unique ID, name,
 * library type, full path and numeric source type, and reads, renames, removes and reorders those
 * elements. The constructor loads the music library file into m_rootElement, or uses a new
 * document when the file is missing. On first use, Rename and the methods ending in RootElement
 * instead load the document-folder library file into the inherited m_clipelement. They then point
 * m_rootElement and m_libraryXmlFile at that same tree and path, so later reads and Save calls act
 * on it. Methods that change the tree save it to disk right away.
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

    /// <summary>
    /// Music Library Data Access Layer
    /// </summary>
    public class MusicLibraryDAL : LibraryXML
    {
        /// <summary>
        /// Element name used for every library entry; it is also handed to the base class as
        /// m_collectionElementName.
        /// </summary>
        private const string MUSIC = "music";
        /// <summary>
        /// Built once in the constructor from the embedded fx and mx resources, so GetThumbnail
        /// returns the same bitmap objects on every call.
        /// </summary>
        private BitmapSource m_fxThumbnail;
        private BitmapSource m_mxThumbnail;

        private static MusicLibraryDAL m_dal;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same object afterwards;
        /// the constructor stays public, so separately built instances keep their own loaded trees.
        /// </summary>
        public static MusicLibraryDAL GetInstance()
        {
            if (m_dal == null)
            {
                m_dal = new MusicLibraryDAL();
            }
            return m_dal;
        }

        #region Constructor

        public MusicLibraryDAL()
        {
            // Converting the resource bitmaps first means a conversion failure surfaces during
            // construction, before any library file is read.
            m_fxThumbnail = SelfDefineConvert.ConvertBitmapToBitmapSource(Properties.Resources.fx);
            m_mxThumbnail = SelfDefineConvert.ConvertBitmapToBitmapSource(Properties.Resources.mx);
            m_collectionElementName = MUSIC;
            m_libraryXmlFile = Folders.GetMusicLibraryXMLFile();
            // A missing file is not treated as an error: the tree comes from CreateXMLDoc and the
            // constructor returns without reading anything.
            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Music Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                // Any load failure, such as malformed XML, is logged with the original exception
                // and rethrown as an ApplicationException carrying a resource message.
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
                Trace.Warning("Music Library DAL: Error loading library xml file.", exp);
                throw new ApplicationException(Properties.Resources.MSG_MusicLoadFail);
            }
        }
        /// <summary>
        /// Always false, so the version checks in the constructor and in the lazy loaders never
        /// replace a loaded tree.
        /// </summary>
        protected override bool IsUpdateNeeded(string version)
        {
            return false;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Copies the index-th music element, counted zero-based in document order across all
        /// nesting levels, into the ref arguments and returns true. A negative or too-large index
        /// returns false and leaves every argument unchanged. With three music elements, index 2
        /// reads the last one and index 3 returns false. A missing unique ID attribute makes Value
        /// throw, which is logged and rethrown.
        /// </summary>
        public bool GetLibraryItemAt(int index, ref Guid uniqueID, ref string name, ref string fullPath, ref LibraryName libraryname, ref SourceType sourceType)
        {
             if (m_rootElement == null)
            {
                return false;
            }

            bool res = false;
            try
            {
                IEnumerable<XElement> musicElems = from c in m_rootElement.Descendants(MUSIC)
                                                  select c;

                // Count and ElementAt each enumerate the lazy query from the start.
                int totalCount = musicElems.Count();
                if ((index >= 0) && (totalCount > index))
                {
                    XElement musicElem = musicElems.ElementAt(index);
                    uniqueID = ConvertToGuid(musicElem.Attribute(UNIQUEID).Value);
                    name = GetValidStringValue(musicElem, NAME);
                    fullPath = GetValidStringValue(musicElem, FULLPATH);

                    libraryname = ConvertStringToLibraryName(GetValidStringValue(musicElem, TYPE));
                    sourceType = ConvertIntToSourceType(GetValidIntValue(musicElem, SOURCETYPE));
                    res = true;
                }
            }
            catch (Exception exp)
            {
                Trace.Error("Music Library DAL: Error when getting clip from the library.", exp);
                throw;
            }
            return res;
        }

        public bool AddItem(Guid guid, string name, string fullPath, LibraryName libraryName,SourceType sourceType)
        {
            return true;
        }

        /// <summary>
        /// Remove the music item from library.
        /// </summary>
        /// <param name="guid"></param>
        public bool RemoveItem(string guid)
        {
            bool bRes = false;
            try
            {
                // The unique ID is compared with guid ignoring case, so upper- and lower-case text
                // of the same GUID both match. Only the first match is removed, and the break
                // stops the lazy query from being enumerated further over a tree that was just
                // changed.
                IEnumerable<XElement> musicElems = from c in m_rootElement.Descendants(MUSIC)
                                                  where string.Compare(GetValidStringValue(c, UNIQUEID), guid, true) == 0
                                                  select c;

                foreach (XElement musicElem in musicElems)
                {
                    musicElem.Remove();
                    bRes = true;
                    break;
                }
            }
            catch (Exception exp)
            {
                Trace.Error("Music Library DAL: Error when removing music from library. ", exp);
                throw;
            }
            finally
            {
                // The file is written only when an element was actually removed; after an
                // exception bRes is still false, so the rethrow happens without a save.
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

        /// <summary>
        /// Writes the whole current tree to m_libraryXmlFile, which after Rename or any RootElement
        /// method is the document-folder file; failures are logged and rethrown.
        /// </summary>
        public void Save()
        {
            try
            {
                m_rootElement.Save(m_libraryXmlFile);
            }
            catch (Exception exp)
            {
                Trace.Error("Music Library DAL: Error when save the music library.", exp);
                throw;
            }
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
            bool renameResult = false;
            // Returns false at once when any argument is null or empty, before any file is loaded.
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(newName))
            {
                return renameResult;
            }
            // On first use this loads the document-folder library, or a new document when that
            // file is missing, into m_clipelement; a load failure is logged and reported as false
            // instead of being thrown.
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetMusicLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                    XAttribute version = m_clipelement.Attribute(VERSION);
                    if ((version != null) && (IsUpdateNeeded(version.Value)))
                    {
                        Trace.Warning("the version of music library Xml file  {0}  is incorrect.", (string)version);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("GraphicLibraryDAL : Load xml file failed as Rename GraphicItem ", ex);
                    return renameResult;
                }
                // Sharing one tree keeps GetLibraryItemAt, RemoveItem and Save consistent with the
                // renames made here.
                m_rootElement = m_clipelement;

            }
            try
            {
                IEnumerable<XElement> musicElems = from c in m_clipelement.Descendants(MUSIC)
                                                  select c;

                // Both the unique ID and the current name must match exactly, case included, and
                // only the first such element is renamed; an element without a NAME attribute
                // makes Value throw, and the catch below logs it.
                foreach (XElement musicElem in musicElems)
                {
                    if (musicElem.Attribute(UNIQUEID).Value == guid && musicElem.Attribute(NAME).Value == name)
                    {
                        musicElem.SetAttributeValue(NAME, newName);
                        renameResult = true;
                        break;
                    }
                }

                // The file is written even when nothing matched, so this also persists any earlier
                // unsaved changes to the tree.
                m_clipelement.Save(m_libraryXmlFile);
            }
            catch (Exception ex)
            {
                Trace.Error("GraphicLibraryDAL :  failed to rename graphic item  at Rename GraphicItem ", ex);
            }

            return renameResult;
        }

        /// <summary>
        /// Gets the FX/MX Music item thumbnail
        /// </summary>
        /// <param name="isFx">isFx</param>
        /// <returns>FX/MX thumbnail image</returns>
        public BitmapSource GetThumbnail(bool isFx)
        {
            if ( isFx)
            {
                return m_fxThumbnail;
            }
            return m_mxThumbnail;
        }

        /// <summary>
        /// Builds a music element from item, inserts it as the first child so it becomes index 0
        /// for GetLibraryItemAt, and saves the file; returns false if loading or saving fails.
        /// </summary>
        public Boolean AddMusicItemToRootElement(MusicItem item)
        {
            Boolean result = false;
            Guid uid = item.UniqueID;
            if (string.IsNullOrEmpty(uid.ToString()))
            {
                return result;
            }
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetMusicLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                    XAttribute version = m_clipelement.Attribute(VERSION);
                    if ((version != null) && (IsUpdateNeeded(version.Value)))
                    {
                        Trace.Warning("the version of music library Xml file  {0}  is incorrect.", (string)version);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("MusiclibraryDAL : Load xml file failed At AddMusicItemToRootElement ", ex);
                    return result;
                }
                m_rootElement = m_clipelement;
            }

            try
            {
                XElement newItem = new XElement(MUSIC,
                        new XAttribute(UNIQUEID, item.UniqueID.ToString()),
                        new XAttribute(NAME, item.Name),
                        new XAttribute(TYPE, item.LibraryType.ToString()),
                        new XAttribute(FULLPATH, item.FullPath),
                        new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType))
                     );

                m_clipelement.AddFirst(newItem);
                m_clipelement.Save(m_libraryXmlFile);
                result = true;
            }
            catch (Exception ex)
            {
                Trace.Error("MusicLibraryDAL: failed to Add music item At AddMusicItemToRootElement ", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removes the first direct-child music element whose unique ID equals strUid exactly, case
        /// included, then saves. Nested music elements are not searched, unlike RemoveItem. This
        /// lazy load does not run the version check the other loaders do.
        /// </summary>
        public Boolean RemoveMusicItemToRootElement(string strUid)
        {
            Boolean result = false;
            if (string.IsNullOrEmpty(strUid))
            {
                return result;
            }
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetMusicLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At RemoveMusicItemToRootElement", ex);
                    return result;
                }
                m_rootElement = m_clipelement;

            }
            try
            {
                XElement delNode = null;
                IEnumerable<XElement> musicElems = from c in m_clipelement.Elements(MUSIC)
                                                  select c;

                foreach (XElement musicElem in musicElems)
                {
                    if (musicElem.Attribute(UNIQUEID).Value == strUid)
                    {
                        delNode = musicElem;
                        break;
                    }
                }
                // When nothing matched, delNode is still null and this call throws; the catch logs
                // it and false is returned without saving.
                delNode.Remove();
                m_clipelement.Save(m_libraryXmlFile);
                result = true;
            }
            catch (Exception ex)
            {
                Trace.Error("MusicLibraryDAL: failed to Add music item At RemoveMusicItemToRootElement ", ex);
            }

            return result;
        }

        /// <summary>
        /// Moves the direct-child music element with ID strSourceUid to sit just before the one
        /// with ID strTargetUid, then saves. For children A, B, C, switching C before A first gives
        /// C, A, B, C, and removing the original C yields C, A, B.
        /// </summary>
        public Boolean SwitchMusicItemToRootElement(string strSourceUid, string strTargetUid)
        {
            Boolean result = false;
            if (string.IsNullOrEmpty(strSourceUid) || String.IsNullOrEmpty(strTargetUid))
            {
                return result;
            }
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetMusicLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                    XAttribute version = m_clipelement.Attribute(VERSION);
                    if ((version != null) && (IsUpdateNeeded(version.Value)))
                    {
                        Trace.Warning("the version of music library Xml file  {0}  is incorrect.", (string)version);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At SwitchMusicItemToRootElement", ex);
                    return result;
                }
                m_rootElement = m_clipelement;

            }
            try
            {
                XElement sourceElement = null;
                XElement targetElement = null;
                IEnumerable<XElement> musicElems = from c in m_clipelement.Elements(MUSIC)
                                                  select c;

                // The loop stops once both elements are found; if either ID is absent its variable
                // stays null and the dereference below throws, which the catch turns into a false
                // result.
                foreach (XElement musicElem in musicElems)
                {
                    if (musicElem.Attribute(UNIQUEID).Value == strSourceUid)
                    {
                        sourceElement = musicElem;
                    }
                    if (musicElem.Attribute(UNIQUEID).Value == strTargetUid)
                    {
                        targetElement = musicElem;
                    }
                    if (targetElement != null && sourceElement != null)
                    {
                        break;
                    }
                }

                // Because sourceElement still has a parent, AddBeforeSelf inserts a copy of it
                // rather than moving it, so the original has to be removed next to avoid a
                // duplicate.
                targetElement.AddBeforeSelf(sourceElement);
                sourceElement.Remove();
                m_clipelement.Save(m_libraryXmlFile);
                result = true;
            }
            catch (Exception ex)
            {
                Trace.Error("MusicLibraryDAL : failed to Switch At SwitchMusicItemToRootElement", ex);
            }
            return result;
        }
        #endregion
    }
}
