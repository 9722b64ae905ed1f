/*
 * Manages the transition library, an XML file whose transition elements record each transition's
 * id, name, file name, description, duration, source type and thumbnail. Reads go through
 * m_rootElement. The constructor loads it from the document-folder file, and
 * ReloadTransitionXmlfile reloads it from the file that Folders.GetTransitionLibraryXMLFile names.
 * Add, move and rename go through m_clipelement, which is loaded on first use from the
 * document-folder file and saved there after each change. While both point to the same path,
 * m_rootElement is made to share that tree, so reads see the edits. Thumbnails are cached per id
 * in m_thumbnailMap, which GetLibraryItemAt and ThumbnailDictionary fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Calvirel.BrabeLor.DAL
{
    public class TransitionLibraryDAL: LibraryXML
    {
        private const string TRANSITION = "transition";
        private const string FILENAME = "filename";

        /// <summary>
        /// Created on the first GetInstance call; later calls return the same object.
        /// </summary>
        private static TransitionLibraryDAL m_dal;
        /// <summary>
        /// Thumbnail cache keyed by transition id, shared by GetLibraryItemAt and
        /// ThumbnailDictionary. Whichever adds an id first keeps its image, and nothing here
        /// removes entries, not even a reload.
        /// </summary>
        private Dictionary<Guid, BitmapSource> m_thumbnailMap;
        /// <summary>
        /// Set only after ThumbnailDictionary walks every element without an exception; until then,
        /// each read of the property scans again.
        /// </summary>
        private bool m_thumbnailsLoaded;

        /// <summary>
        /// Build the transition library dal object
        /// </summary>
        public static TransitionLibraryDAL GetInstance()
        {
            if(m_dal == null)
            {
               m_dal = new TransitionLibraryDAL();
            }
            return m_dal;
        }

        /// <summary>
        /// Save transition item thumbnail to an image file
        /// </summary>
        /// <returns>path of the saved thumbnail</returns>
        public string SaveTransitionLibraryItemThumbnail(BitmapSource itemThumbNailSource, string itemName)
        {
            // The image goes to the path built from the item name, and that path is built again
            // for the caller, who stores it as THUMBNAILPATH. Conversion or save errors propagate
            // out of this method.
            using (System.Drawing.Image image = SelfDefineConvert.ConvertBitmapSourceToImage(itemThumbNailSource))
            {
                image.Save(Folders.CreatTransitionLibraryThumbNailPath(itemName));
            }

            return Folders.CreatTransitionLibraryThumbNailPath(itemName);
        }

        /// <summary>
        /// Delete current transition library xml file in the document folder
        /// </summary>
        /// <returns>true if the file no longer exists</returns>
        public bool DeleteTransitionXmlFileAtDocument()
        {
            // Returns true when the file is absent from the start or the delete succeeds; any
            // exception from File.Delete is swallowed and yields false.
            bool bSuccess = false;
            if(!File.Exists(Folders.GetTransitionLibraryXMLFileAtDocument()))
            {
               bSuccess = true;
            }
            else
            {
               try
               {
                   File.Delete(Folders.GetTransitionLibraryXMLFileAtDocument());
                   bSuccess = true;
               }
               catch (Exception)
               {
                  bSuccess = false;
               }
               return bSuccess;
            }
         return bSuccess;
        }

        /// <summary>
        /// Reload transition library xml file
        /// </summary>
        public void  ReloadTransitionXmlfile()
        {
            // Switches reads to the file GetTransitionLibraryXMLFile names, which can differ from
            // the document-folder file the constructor used.
            m_libraryXmlFile = Folders.GetTransitionLibraryXMLFile();
            // the document library is loaded again by the next add, move or rename.
            m_clipelement = null;
            if (!File.Exists(m_libraryXmlFile))
            {
               Trace.Warning("Transision Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
               // Without the file, reads start from an empty document and the previous tree is
               // dropped.
               m_rootElement = CreateXMLDoc();
               return;
            }

            try
            {
               XElement rootElement = XElement.Load(m_libraryXmlFile);
               // The old tree is emptied only after the new file has parsed, so a load failure
               // leaves it intact.
               m_rootElement.RemoveAll();
               m_rootElement = rootElement;
               XAttribute attr = m_rootElement.Attribute(VERSION);
               if (attr != null && IsUpdateNeeded(attr.Value))
               {
                  Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)attr);
                  m_rootElement = CreateXMLDoc();
                }
            }
            catch (Exception ex)
            {
               Trace.Warning("Graphic Library DAL: Error loading library xml file.", ex);
               // Rethrows, unlike the add, move and rename methods, so callers see load errors.
               throw;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TransitionLibraryDAL()
        {
            m_thumbnailMap = new Dictionary<Guid,BitmapSource>();

            // Every query, ThumbnailDictionary and AddItem look elements up by this name, so it
            // must match the TRANSITION elements the edit methods write.
            m_collectionElementName = TRANSITION;

            // Starting from the document-folder file makes m_libraryXmlFile equal the path the
            // edit methods load, which is what lets them share one tree with m_rootElement.
            m_libraryXmlFile = Folders.GetTransitionLibraryXMLFileAtDocument();
            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Transision Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
                // A missing file gives an empty library in memory; it is not written here.
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                m_rootElement = XElement.Load(m_libraryXmlFile);
                XAttribute attr = m_rootElement.Attribute(VERSION);
                if (attr != null && IsUpdateNeeded(attr.Value))
                {
                    Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)attr);
                    m_rootElement = CreateXMLDoc();
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Graphic Library DAL: Error loading library xml file.", ex);
                // Load errors propagate, so GetInstance throws and m_dal stays null, and the next
                // GetInstance call tries again.
                throw;
            }
        }

        protected override bool IsUpdateNeeded(string version)
        {
            // Always false, so the version checks in this class never replace a loaded document.
            return false;
        }

        /// <summary>
        /// Query item data at specific index in the document library file
        /// </summary>
        public bool GetLibraryItemAtDocument(int index, ref Guid uniqueID, ref string name, ref string filename, ref string description, ref string fullPath, ref string thumbnailpath, ref TimeSpan duration, ref SourceType sourceType)
        {
           // The index is zero-based over all transition elements in document order, at any depth.
           // The ref arguments are written as they are read, so on a false return for a missing
           // file, uniqueID, name, description, filename and fullPath already hold the item's
           // values while duration, sourceType and thumbnailpath do not.
           if (m_rootElement == null)
           {
              return false;
           }

           bool success = false;
           try
           {
              var collection = from c in m_rootElement.Descendants(m_collectionElementName)
                               select c;
              // Count walks the whole collection and ElementAt walks it again up to the index, so
              // each call makes two passes over the elements.
              int count = collection.Count();

              // An index below zero, or at or past the count (for example 3 with three items),
              // returns false without touching the ref arguments.
              if (index >= 0 && count > index)
              {
                 XElement element = collection.ElementAt(index);
                 // A missing uniqueid attribute throws here; the error is logged and rethrown.
                 uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                 name = GetValidStringValue(element, NAME);
                 description = GetValidStringValue(element, DESCRIPTION);
                 filename = GetValidStringValue(element, FILENAME);

                 // The full path is rebuilt from the stored file name, so entries follow the
                 // transition folder rather than a saved absolute path.
                 fullPath = Folders.GetTransitionFilePath(filename);
                 if (!File.Exists(fullPath))
                 {
                     // Just log a warning if we can't find the file.
                     Trace.Warning("TransisionItem library loaded warning: lost the file {0} ", fullPath);
                     // Only the transition file is checked; the thumbnail file named by
                     // THUMBNAILPATH is not.
                     return false;
                 }
                 duration = GetValidTimeSpanValue(element, DURATION);
                 sourceType = ConvertIntToSourceType(GetValidIntValue(element, SOURCETYPE));
                 thumbnailpath = GetValidStringValue(element, THUMBNAILPATH);

                 success = true;
              }
           }
           catch (Exception ex)
           {
              Trace.Error("Transition Library  DAL: Error when getting clip from the library.", ex);
              throw;
           }
           return success;
        }

        /// <summary>
        /// Query item data at specific index
        /// </summary>
        public bool GetLibraryItemAt(int index, 
            ref Guid uniqueID,
            ref string name, 
            ref string filename, 
            ref string description, 
            ref string fullPath, 
            ref BitmapSource thumbNail,
            ref TimeSpan duration, 
            ref SourceType sourceType)
        {
            // Unlike GetLibraryItemAtDocument, this reads the thumbnail embedded as a string in
            // the THUMBNAIL attribute, which AddItem writes, and it does not check that the
            // transition file exists.
            if (m_rootElement == null)
            {
                return false;
            }

            bool success = false;
            try
            {
               var collection = from c in m_rootElement.Descendants(m_collectionElementName)
                                select c;
               int count = collection.Count();

               if (index >= 0 && count > index)
               {
                  XElement element = collection.ElementAt(index);
                  uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                  name = GetValidStringValue(element, NAME);
                  description = GetValidStringValue(element, DESCRIPTION);
                  filename = GetValidStringValue(element, FILENAME);

                  fullPath = Folders.GetTransitionFilePath(filename);
                  duration = GetValidTimeSpanValue(element, DURATION);
                  sourceType = ConvertIntToSourceType(GetValidIntValue(element, SOURCETYPE));

                  // A cached image wins over the element's attribute, including one cached by
                  // ThumbnailDictionary from a THUMBNAILPATH file.
                  if (m_thumbnailMap.ContainsKey(uniqueID))
                  {
                      thumbNail = m_thumbnailMap[uniqueID];
                  }
                  else
                  {
                      string thumbNailValue = GetValidStringValue(element, THUMBNAIL);

                      // An empty or missing attribute gives a null thumbnail that is not cached,
                      // so later calls read the attribute again.
                      if (string.IsNullOrEmpty(thumbNailValue))
                      {
                          thumbNail = null;
                      }
                      else
                      {
                          thumbNail = SelfDefineConvert.ConvertStringToBitmapSource(thumbNailValue);
                          if (!m_thumbnailMap.ContainsKey(uniqueID))
                          {
                              m_thumbnailMap.Add(uniqueID, thumbNail);
                          }
                      }
                  }

                  success = true;
               }
               }
            catch (Exception ex)
            {
                Trace.Error("Transition Library  DAL: Error when getting clip from the library.", ex);
                throw;
            }
            return success;
        }

        /// <summary>
        /// Add a new item to the library.
        /// </summary>
        /// <param name="guid">unique Id</param>
        /// <param name="name">Display name</param>
        /// <param name="description">Description</param>
        /// <param name="fullPath">Path to media clip</param>
        /// <param name="thumbNail">BitmapSource</param>
        /// <param name="duration">Duration of the clip</param>
        public bool AddItem(Guid guid, string name, string description,string fullPath, BitmapSource thumbNail, TimeSpan duration)
        {
            // Writes to m_rootElement and m_libraryXmlFile, not to the m_clipelement tree the
            // other edit methods use, unless the two currently share one tree.
            if (m_rootElement == null)
            {
                return false;
            }

            bool success = false;
            try
            {
               // Only the file name is stored; for example, a path ending in fade.wmv keeps
               // fade.wmv, and readers rebuild the full path from the transition folder.
               string fileName =Path.GetFileName(fullPath);
                // A null description is stored as the name. No source type or thumbnail path
                // attribute is written, so readers get whatever GetValidIntValue and
                // GetValidStringValue return for a missing attribute.
                XElement newElement = new XElement(m_collectionElementName,
                    new XAttribute(UNIQUEID, guid.ToString()),
                    new XAttribute(NAME, name),
                    new XAttribute(FILENAME, fileName),
                    new XAttribute(DESCRIPTION, description ?? name),
                    new XAttribute(DURATION, duration.ToString()),
                    new XAttribute(THUMBNAIL, SelfDefineConvert.ConvertBitmapSourceToString(thumbNail))
                );

                m_rootElement.Add(newElement);
                success = true;
            }
            catch (Exception ex)
            {
                Trace.Error("Transition Library DAL: Error when adding to library.", ex);
                throw;
            }
            finally
            {
                // The save in finally runs even after a failure, so a partly failed add still
                // rewrites the file from the current tree, and an error from the save replaces the
                // original exception.
                m_rootElement.Save(m_libraryXmlFile);
            }
            return success;
        }

        /// <summary>
        /// Get the thumb over the xml file.
        /// </summary>
        public Dictionary<Guid, BitmapSource> ThumbnailDictionary
        {
           get
           {
              // Scans once. The dictionary returned is the live cache itself, so callers that
              // change it also change what GetLibraryItemAt returns.
              if (m_thumbnailsLoaded)
              {
                 return m_thumbnailMap;
              }

              try
              {
                 var collection = from c in m_rootElement.Descendants(m_collectionElementName)
                                  select c;

                 foreach (XElement element in collection)
                 {
                    Guid uniqueID = ConvertToGuid(element.Attribute(UNIQUEID).Value);
                    string thumbnailPath = GetValidStringValue(element, THUMBNAILPATH);
                    BitmapSource thumbNail = null;
                    // Elements whose thumbnail file is missing are skipped and get no entry,
                    // rather than a null one.
                    if (!File.Exists(thumbnailPath))
                    {
                        thumbNail = null;
                    }
                    else
                    {
                        thumbNail = Images.GetImageThumbnail(thumbnailPath);
                    
                        // An id already cached, for example by GetLibraryItemAt, keeps its earlier
                        // image.
                        if (!m_thumbnailMap.ContainsKey(uniqueID))
                        {
                            m_thumbnailMap.Add(uniqueID, thumbNail);
                        }
                    }
                 }
                 m_thumbnailsLoaded = true;
              }
              catch (Exception ex)
              {
                 // On an error the flag stays false, so the entries added before the failure
                 // remain and the next read rescans.
                 Trace.Error("Transition Library DAL: Error when load thumbnails.", ex);
              }
              return m_thumbnailMap;
           }
        }

       /// <summary>
       /// add TransitionItem to the Transition XML Element,
       /// </summary>
       /// <param name="item"> item need to be add</param>
       /// <returns>true or false </returns>
        public bool AddTransitionItemToRootElement(TransitionItem item)
        {
            bool success = false;
            // A null item throws here, before the try blocks, so it reaches the caller as an
            // exception rather than a false return.
            Guid gID = item.UniqueID;

            if(string.IsNullOrEmpty(gID.ToString()))
            {
                return success;
            }
            
            // Loads the document-folder file only when no edit tree exists yet;
            // ReloadTransitionXmlfile clears m_clipelement to force this. A load failure returns
            // false.
            if(m_clipelement == null)
            {
               try
               {
                  m_clipelementXmlFile = Folders.GetTransitionLibraryXMLFileAtDocument();
                  m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                  XAttribute attr = m_clipelement.Attribute(VERSION);
                  if (attr != null && IsUpdateNeeded(attr.Value))
                  {
                     Trace.Warning("the version of transition library Xml file  {0}  is incorrect.", (string)attr);
                     m_clipelement = CreateXMLDoc();
                  }
               }
               catch(Exception ex)
               {
                  Trace.Error("Transition Library DAL: Load xml file failed At AddTransitionItemToRootElement.", ex);
                  return success;
               }
               // Sharing the tree keeps the readers in step with edits while reads and edits use
               // one file; after a reload from a different file, the two trees stay separate.
               if (m_libraryXmlFile == m_clipelementXmlFile)
               {
                  m_rootElement = m_clipelement;
               }
            }
            
            try
            {
                // The thumbnail file is written before the element is added, so a failure after
                // this point leaves the image on disk but no entry for it.
                string thumbnailPath = SaveTransitionLibraryItemThumbnail(item.ThumbNail, item.Name);

                // The duration is the item's span, StopTime minus StartTime; for example, 1.5 s to
                // 3 s is stored as 00:00:01.5000000.
                XElement element = new XElement(TRANSITION,
                    new XAttribute(UNIQUEID, item.UniqueID.ToString()),
                    new XAttribute(NAME, item.Name),
                    new XAttribute(FILENAME, item.Filename),
                    new XAttribute(DESCRIPTION, item.Description),
                    new XAttribute(DURATION, (item.StopTime - item.StartTime).ToString()),
                    new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType)),
                    new XAttribute(THUMBNAILPATH, thumbnailPath)
                    );

                // Appended last, so the new transition comes at the end of the library order.
                m_clipelement.Add(element);

                m_clipelement.Save(m_clipelementXmlFile);
                success = true;
            }
            catch(Exception ex)
            {
                Trace.Error("Transition Library DAL: failed to Add Transition item At AddTransitionItemToRootElement.", ex);
            }
            return success;
        }

       /// <summary>
       /// Move the source transition in front of the target transition in the RootElement.
       /// </summary>
       /// <param name="strSourceUid">Unique id of the item to move</param>
       /// <param name="strTargetUid">Unique id of the item to move before</param>
       /// <returns>true or false</returns>
        public bool SwitchTransitionItemToRootElement(string strSourceUid, string strTargetUid)
        {
            bool success = false;
            if (string.IsNullOrEmpty(strSourceUid) || string.IsNullOrEmpty(strTargetUid))
            {
                return success;
            }

            if (m_clipelement == null)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetTransitionLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    XAttribute attr = m_clipelement.Attribute(VERSION);
                    if (attr != null && IsUpdateNeeded(attr.Value))
                    {
                        Trace.Warning("the version of transition library Xml file  {0}  is incorrect.", (string)attr);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("Transition Library DAL: Load xml file failed At SwitchTransitionItemToRootElement ", ex);
                    return success;
                }
                if (m_libraryXmlFile == m_clipelementXmlFile)
                {
                    m_rootElement = m_clipelement;
                }
            }

            try
            {
                XElement sourceElement = null;
                XElement targetElement = null;

                // Only direct transition children of the root are searched, while Rename and the
                // readers search at any depth.
                var collection = from c in m_clipelement.Elements(TRANSITION)
                                 select c;

                foreach (XElement ele in collection)
                {
                    // Ids are compared as plain strings, so they must be passed in the same form
                    // that Guid.ToString wrote them.
                    if (ele.Attribute(UNIQUEID).Value == strSourceUid)
                    {
                        sourceElement = ele;
                    }
                    if (ele.Attribute(UNIQUEID).Value == strTargetUid)
                    {
                        targetElement = ele;
                    }
                    // Stops as soon as both ids are found; when one is missing, the loop ends with
                    // that element still null.
                    if (sourceElement != null && targetElement != null)
                    {
                        break;
                    }
                }
                // Adding the source before the target, then removing the source, puts it directly
                // ahead of the target: for example, A,B,C with source C and target A becomes
                // C,A,B. LINQ to XML adds a copy of an element that already has a parent, which is
                // why the original must be removed. If either id was not found, this throws, the
                // error is logged, and false is returned with nothing saved.
                targetElement.AddBeforeSelf(sourceElement);
                sourceElement.Remove();

                m_clipelement.Save(m_clipelementXmlFile);
                success = true;
            }
            catch (Exception ex)
            {
                Trace.Error("TransitionLibraryDAL:  fail to Switch transition item At SwitchtransitionItemToRootEelement : ", ex);
            }
            return success;
        }

        /// <summary>
        /// Rename the transition Item
        /// </summary>
        /// <param name="guid">Unique id of the item</param>
        /// <param name="name">Current name of the item</param>
        /// <param name="newName">New name of the item</param>
        /// <returns>true or false</returns>
        public bool Rename(string guid, string name, string newName)
        {
            // Both the id and the current name must match, so a stale name leaves the item
            // unchanged and the call returns false.
            bool success = false;

            // the arguments must not be empty
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(newName))
            {
                return success;
            }

            if (m_clipelement == null)
            {
                try
                {
                    m_clipelementXmlFile = Folders.GetTransitionLibraryXMLFileAtDocument();
                    m_clipelement = File.Exists(m_clipelementXmlFile) ? XElement.Load(m_clipelementXmlFile) : CreateXMLDoc();
                    XAttribute attr = m_clipelement.Attribute(VERSION);
                    if (attr != null && IsUpdateNeeded(attr.Value))
                    {
                        Trace.Warning("the version of transition library Xml file  {0}  is incorrect.", (string)attr);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("GraphicLibraryDAL : Load xml file failed At Rename ", ex);
                    return success;
                }
                if (m_libraryXmlFile == m_clipelementXmlFile)
                {
                    m_rootElement = m_clipelement;
                }
            }

            try
            {
                var collection = from c in m_clipelement.Descendants(TRANSITION)
                                 select c;

                foreach(XElement ele in collection)
                {
                    if (ele.Attribute(UNIQUEID).Value == guid && ele.Attribute(NAME).Value == name)
                    {
                        // Update the attributes of the element itself
                        ele.SetAttributeValue(NAME, newName);
                        success = true;
                        break;
                    }
                }
                // The file is saved even when no element matched, so every call that gets past
                // loading rewrites it.
                m_clipelement.Save(m_clipelementXmlFile);
            }
            catch (Exception ex)
            {
                Trace.Error("GraphicLibraryDAL :  failed to rename graphic item  at Rename GraphicItem ", ex);
            }
            return success;
        }
    }
}
