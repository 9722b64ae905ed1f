/*
 * Reads and edits an XML clip library file whose root holds "clip" elements; each clip has a type
 * attribute and an "item" child carrying the unique id, name, full path, duration, source type,
 * last-modified time and thumbnail data. The constructor loads the file, or builds an empty
 * document when the file is absent. When the version attribute calls for it, the constructor first
 * copies text areas from the title library file and then stamps the current version and saves. The
 * index-based getters walk the direct clip children of m_rootElement and fill ref parameters,
 * while the guid-based updates search item descendants. Rename, add, switch and remove load
 * m_clipelement on first use and point m_rootElement at it, so both fields then share one tree.
 * The edit methods write the whole file right after changing the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows.Media.Imaging;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;
using Calvirel.BrabeLor.DAL.Properties;
using System.Windows;
namespace Calvirel.BrabeLor.DAL
{
    /// <summary>
    /// Data access for the clip library, derived from LibraryXML; the unqualified fields and
    /// helpers it uses, such as m_rootElement, m_libraryXmlFile, CreateXMLDoc and
    /// GetValidStringValue, are inherited from that base.
    /// </summary>
    public class ClipLibraryDAL : LibraryXML
    {
        /// <summary>
        /// Parameters for the clip library.
        /// </summary>
        public struct ClipParameters
        {
            /// <summary>
            /// The only field. The getters fill it from the item's lastmodifiedtime attribute,
            /// except for title and credit clips, where the caller's value is left as it was.
            /// </summary>
            public DateTime LastModifiedTime;
        }
        /// <summary>
        /// Element and attribute names used in the library XML. TITLE, INTRO, OUTRO, CREDIT, PHOTO
        /// and CLIP are also values of a clip's type attribute, which the getters' switch
        /// statements match exactly and case-sensitively.
        /// </summary>
        private const string CLIP = "clip";
        private const string LASTMODIFIEDTIME = "lastmodifiedtime";
        private const string ISVIDEO = "isvideo";
        private const string DELETEFILEONREMOVE = "deletefileonremove";
        private const string ITEM = "item";
        private const string TITLE = "title";
        private const string INTRO = "intro";
        private const string OUTRO = "outro";
        private const string CREDIT = "credit";
        private const string PHOTO = "photo";
        private const string TEXTAREAS="textareas";
        /// <summary>
        /// Shared instance handed out by GetInstance; stays null until the first successful
        /// construction.
        /// </summary>
        private static ClipLibraryDAL m_dal;
        /// <summary>
        /// Builds the instance on the first call, which loads the library file through the
        /// constructor, and returns that same object afterwards. If the constructor throws, m_dal
        /// stays null and the next call tries again. The constructor is public, so other instances
        /// can still be created directly.
        /// </summary>
        public static ClipLibraryDAL GetInstance()
        {
            if (m_dal == null)
            {
                m_dal = new ClipLibraryDAL();
            }

            return m_dal;
        }

        /// <summary>
        /// design to save bitmapSource as jpg image for thumb nail
        /// </summary>
        /// <param name="itemThumbNailSource"> BitmapSource as a thunm nail </param>
        /// <param name="itemName">ClipItem Name</param>
        /// <returns> Get the path of clip thumb nail </returns>
        public string SaveClipLibraryItemThumbNail(BitmapSource itemThumbNailSource , string itemName)
        {
            // Converts the WPF bitmap to a System.Drawing image and saves it to the path built
            // from itemName; the using block disposes the image even if Save throws.
            using (System.Drawing.Image image = SelfDefineConvert.ConvertBitmapSourceToImage(itemThumbNailSource))
            {
                image.Save(Folders.CreatClipLibraryThumbNailPath(itemName));
            }

            // The path is built again instead of being kept, so the returned path matches the
            // saved file only if CreatClipLibraryThumbNailPath gives the same result for the same
            // name.
            return Folders.CreatClipLibraryThumbNailPath(itemName);
        }
     
        /// <summary>
        /// Loads the library into m_rootElement. A missing file gives an empty in-memory document,
        /// a load or upgrade failure throws ApplicationException, and an outdated version is merged
        /// and saved before the constructor returns.
        /// </summary>
        public ClipLibraryDAL()
        {
            m_collectionElementName = CLIP;

            m_libraryXmlFile = Folders.GetClipLibraryXMLFile();

            // The empty document is not written here; the file first appears on disk when a later
            // edit saves.
            if (!File.Exists(m_libraryXmlFile))
            {
                Trace.Warning("Clip Library DAL: Initialized. Unable to find the library file. {0}", m_libraryXmlFile);
                m_rootElement = CreateXMLDoc();
                return;
            }

            try
            {
                // XElement.Load throws on a malformed file or an unreadable path, which sends
                // control to the catch below.
                m_rootElement = XElement.Load(m_libraryXmlFile);

                XAttribute versionAttr = m_rootElement.Attribute(VERSION);

                // A missing or empty version attribute skips the upgrade, so such a file is used
                // exactly as loaded.
                if (versionAttr != null && !string.IsNullOrEmpty(versionAttr.Value))
                {
                    // if it is needed to update version for old version XML.
                    if (IsUpdateNeeded(versionAttr.Value))
                    {
                        // Order matters: text areas are merged in before the version is stamped
                        // and the file saved, so a failure in MergeUpdate leaves the file on disk
                        // unchanged and ends in the catch below.
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.",versionAttr.Value);
                        // retain textarea data before they had been removed.
                        MergeUpdate(m_rootElement);
                        // update the version.
                        m_rootElement.Attribute(VERSION).SetValue(AssemblyVersion);
                        //save the new version of clip.
                        m_rootElement.Save(m_libraryXmlFile);
                    }
                 }
            }
            catch (Exception ex)
            {
                // Covers both loading and the upgrade steps; the tree is reset to an empty
                // document before rethrowing.
                Trace.Warning("Clip Library DAL: Error loading library xml file.", ex);
                m_rootElement = CreateXMLDoc();
                // The caller sees only the resource message; the original exception is logged but
                // not attached as the inner exception.
                throw new ApplicationException(Resources.MSG_ClipLoadFail);
            }
        }

        /// <summary>
        /// Retain existented textareas data in the ClipLibraryRegister.xml before a new version XML file is replace old one.
        /// </summary>
        /// <param name="rootElement">the root element need to keep attributes values</param>
        private void MergeUpdate(XElement rootElement)
        {
            // The title library file must exist and parse, or Load throws and the constructor
            // reports a load failure.
            string titlePath = Folders.GetTitleLibraryXMLFile();
            XElement titleLibraryElement = XElement.Load(titlePath);
            // Search "UpDate" sign in title library xml.
            var newTitleItems = from c in titleLibraryElement.Descendants(CLIP)
                                where GetOptionalValidDoubleValue(c, UPDATE) == 1
                                select c;

            // Takes each clip in the title library whose update attribute reads as 1. Its first
            // text area is copied into every clip in this library whose first item has the same
            // unique id and whose type attribute matches, with both comparisons case-insensitive.
            foreach (var item in newTitleItems)
            {
                // ElementAt(0) throws if the title entry has no textarea child.
                var newTextArea=item.Elements(TEXTAREA).ElementAt(0);
                    
                // The query runs lazily inside the foreach. Every clip in this library needs an
                // item child with a uniqueid attribute and a type attribute, or the comparison
                // throws.
                var result = from m in rootElement.Descendants(CLIP)
                                where string.Compare(m.Elements(ITEM).ElementAt(0).Attribute(UNIQUEID).Value, item.Attribute(UNIQUEID).Value, true) == 0
                                && string.Compare(m.Attribute(TYPE).Value, item.Attribute(TYPE).Value, true) == 0
                                select m;

                 // ReplaceNodes drops all current children of textareas. Because newTextArea still
                 // belongs to the title tree, LINQ to XML adds a copy, so each matching clip gets
                 // its own element. A clip item without a textareas child makes Element return
                 // null and throws.
                 foreach (var res in result)
                 { 
                     // replace current node with the node from tiltle library xml file.
                      res.Element(ITEM).Element(TEXTAREAS).ReplaceNodes(newTextArea);
                 }
            }

        }
     
        /// <summary>
        /// Searches every item descendant for a case-insensitive unique id match. The first match
        /// sets LastModifiedTime and returns true; with no match it returns false and param is
        /// untouched.
        /// </summary>
        public bool GetLibraryItemParameters(string guid, ref ClipParameters param)
        {
            var fd = from c in m_rootElement.Descendants(ITEM)
                     where string.Compare(GetValidStringValue(c, UNIQUEID), guid, true) == 0
                     select c;

            foreach (var f in fd)
            {
                param.LastModifiedTime = GetValidDateTimeValue(f, LASTMODIFIEDTIME);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns the clip at the position given.
        /// </summary>
        public bool GetAllLibraryItemAt(int index,
            ref Guid uniqueID ,
            ref string name, ref string fullPath,
            ref BitmapSource thumbNail, ref TimeSpan duration,
            ref ClipParameters param,
            ref LibraryName libraryname,
            ref List<TextArea> supportedAreas,
            ref SourceType sourceType)
        {
            //Return if root element is null
            if (m_rootElement == null)
                return false;

            // Becomes true whenever the index is in range, even if the clip has no item child; in
            // that case no ref parameter is changed.
            bool boolSuccess = false;

            try
            {
                // Only direct clip children of the root count, in document order. New entries are
                // inserted at the front, so index 0 is the most recently added. With three clips,
                // index 2 returns the last one and index 3 returns false.
                var c = from item in m_rootElement.Elements(CLIP)
                        select item;
                int count = c.Count();

                if (index >= 0 && count > index)
                {
                    var clipLibraryItem = c.ElementAt(index);
                    // A clip without a type attribute throws here; the catch logs it and rethrows.
                    string type = clipLibraryItem.Attribute(TYPE).Value;
                    var items = from item in clipLibraryItem.Elements(ITEM)
                                select item;
                    int itemCount = items.Count();

                    if (itemCount > 0)
                    {
                        // Only the first item child is read; any further items in the same clip
                        // are ignored.
                        var item = items.ElementAt(0);

                        uniqueID = ConvertToGuid(item.Attribute(UNIQUEID).Value);
                        name = GetValidStringValue(item, NAME);
                        fullPath = GetValidStringValue(item, FULLPATH);


                        duration = GetValidTimeSpanValue(item, DURATION);
                        sourceType = ConvertIntToSourceType(GetValidIntValue(item,SOURCETYPE));

                        // An unrecognised type leaves libraryname as the caller passed it in, and
                        // the checks below then treat it like a non-title entry.
                        switch (type)
                        {
                            //如果是标题的话才有textarea
                            case TITLE:
                                libraryname = LibraryName.TITLE_CLIP;
                                var textarea = from textareas in item.Elements(TEXTAREAS)
                                               select textareas;

                                int areacount = textarea.Count();

                                // supportedAreas is replaced only when a textareas child exists;
                                // otherwise the caller's list is kept.
                                if (areacount > 0)
                                {
                                    var area = textarea.ElementAt(0);
                                    supportedAreas = GetTextAreas(area);
                                }
 
                                break;
                            case CREDIT:
                                libraryname = LibraryName.CREDIT_CLIP;
                                var creditTextarea = from textareas in item.Elements(TEXTAREAS)
                                               select textareas;

                                int creditAreacount = creditTextarea.Count();

                                if (creditAreacount > 0)
                                {
                                    var area = creditTextarea.ElementAt(0);
                                    supportedAreas = GetTextAreas(area);
                                }

                                break;
                            case INTRO:
                                libraryname = LibraryName.INTRO_CLIP;
                                break;

                            case OUTRO:
                                libraryname = LibraryName.OUTRO_CLIP;
                                break;

                            case PHOTO:
                                libraryname = LibraryName.PHOTO;
                                break;

                            case CLIP:
                                libraryname = LibraryName.CLIP;
                                break;
                           
                            default:
                                break;
                        }
                        //Only retrieves the last modified time. 
                        //If this is a pattern or image, the generation of the thumbnail needs to calculate separately and then compared with this value.
                        if (libraryname != LibraryName.TITLE_CLIP
                            && libraryname != LibraryName.CREDIT_CLIP)
                        {
                            param.LastModifiedTime = GetValidDateTimeValue(item, LASTMODIFIEDTIME);
                        }

                        // The thumbnail attribute holds the string form produced by
                        // ConvertBitmapSourceToString in UpdateClip; an empty value gives a null
                        // thumbnail, and a non-empty value is decoded back into a bitmap.
                        string strthumbnail=GetValidStringValue(item, THUMBNAIL);
                        if (string.IsNullOrEmpty(strthumbnail))
                        {
                            thumbNail = null;
                        }
                        else
                        {
                            thumbNail = SelfDefineConvert.ConvertStringToBitmapSource(strthumbnail);
                        }

                    }

                    boolSuccess = true;
                }
            }
            catch (Exception e)
            {
                Trace.Error("Clip Library DAL: Error when getting clip from the library.", e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            return boolSuccess;
        }

        /// <summary>
        /// Same walk as GetAllLibraryItemAt, but it returns the stored thumbnail path instead of
        /// decoding a bitmap. It returns false when the media file at fullPath no longer exists.
        /// </summary>
        public bool GetLibraryItemAt(int index,
           ref Guid uniqueID,
          ref string name, ref string fullPath, ref string thumbnailPath,
        ref TimeSpan duration,
          ref ClipParameters param,
          ref LibraryName libraryname,
        ref List<TextArea> supportedAreas,
        ref SourceType sourceType)
        {
            //Return if root element is null
            if (m_rootElement == null)
                return false;

            bool boolSuccess = false;

            try
            {
                var c = from item in m_rootElement.Elements(CLIP)
                        select item;
                int count = c.Count();

                if (index >= 0 && count > index)
                {
                    var clipLibraryItem = c.ElementAt(index);
                    string type = clipLibraryItem.Attribute(TYPE).Value;
                    var items = from item in clipLibraryItem.Elements(ITEM)
                                select item;
                    int itemCount = items.Count();

                    if (itemCount > 0)
                    {
                        var item = items.ElementAt(0);

                        uniqueID = ConvertToGuid(item.Attribute(UNIQUEID).Value);
                        name = GetValidStringValue(item, NAME);
                        fullPath = GetValidStringValue(item, FULLPATH);
                        duration = GetValidTimeSpanValue(item, DURATION);
                        sourceType = ConvertIntToSourceType(GetValidIntValue(item, SOURCETYPE));


                        thumbnailPath = GetValidStringValue(item, THUMBNAILPATH);

                        // The early return comes after uniqueID, name, fullPath, duration,
                        // sourceType and thumbnailPath are already set, but before libraryname,
                        // supportedAreas and param. To the caller this false looks the same as an
                        // index out of range.
                        if (!File.Exists(fullPath))
                        {
                            Trace.Warning("ClipItem library loaded warning: lost the file {0} ",fullPath);
                            return false;
                        }

                        switch (type)
                        {
                            //如果是标题的话才有textarea
                            case TITLE:
                                libraryname = LibraryName.TITLE_CLIP;
                                var textarea = from textareas in item.Elements(TEXTAREAS)
                                               select textareas;

                                int areacount = textarea.Count();

                                if (areacount > 0)
                                {
                                    var area = textarea.ElementAt(0);
                                    supportedAreas = GetTextAreas(area);
                                }

                                break;
                            case CREDIT:
                                libraryname = LibraryName.CREDIT_CLIP;
                                var creditTextarea = from textareas in item.Elements(TEXTAREAS)
                                                     select textareas;

                                int creditAreacount = creditTextarea.Count();

                                if (creditAreacount > 0)
                                {
                                    var area = creditTextarea.ElementAt(0);
                                    supportedAreas = GetTextAreas(area);
                                }

                                break;
                            case INTRO:
                                libraryname = LibraryName.INTRO_CLIP;
                                break;

                            case OUTRO:
                                libraryname = LibraryName.OUTRO_CLIP;
                                break;

                            case PHOTO:
                                libraryname = LibraryName.PHOTO;
                                break;

                            case CLIP:
                                libraryname = LibraryName.CLIP;    
                                break;

                            default:
                                break;
                        }
                        //Only retrieves the last modified time. 
                        //If this is a pattern or image, the generation of the thumbnail needs to calculate separately and then compared with this value.
                        if (libraryname != LibraryName.TITLE_CLIP
                            && libraryname != LibraryName.CREDIT_CLIP)
                        {
                            param.LastModifiedTime = GetValidDateTimeValue(item, LASTMODIFIEDTIME);
                        }
                    }

                    boolSuccess = true;
                }
            }
            catch (Exception e)
            {
                Trace.Error("Clip Library DAL: Error when getting clip from the library.", e);
                throw;
            }

            return boolSuccess;
        }
        /// <summary>
        /// Returns the clip at the position given.
        /// </summary>
        public bool GetLibraryItemAt(int index,
            ref Guid uniqueID, 
            ref string name, ref string fullPath,
            ref BitmapSource thumbNail, ref TimeSpan duration,
            ref ClipParameters param,
            ref LibraryName libraryname)
        {
            //Return if root element is null
            if (m_rootElement == null)
                return false;

            // This overload reads no source type and no text areas, performs no file check, and
            // decodes the thumbnail string like GetAllLibraryItemAt.
            bool boolSuccess = false;

            try
            {
                var c = from item in m_rootElement.Elements(CLIP)
                        select item;
                int count = c.Count();

                if (index >= 0 && count > index)
                {
                    var clipLibraryItem = c.ElementAt(index);
                    string type = clipLibraryItem.Attribute(TYPE).Value;
                    var items = from item in clipLibraryItem.Elements(ITEM)
                                select item;
                    int itemCount = items.Count();

                    if (itemCount > 0)
                    {
                        var item = items.ElementAt(0);

                        uniqueID = ConvertToGuid(item.Attribute(UNIQUEID).Value);
                        name = GetValidStringValue(item, NAME);
                        fullPath = GetValidStringValue(item, FULLPATH);


                        duration = GetValidTimeSpanValue(item, DURATION);

                        // In this overload, title and credit entries only set libraryname.
                        switch (type)
                        {
                            case TITLE:
                                libraryname = LibraryName.TITLE_CLIP;
                                break;
                            case CREDIT:
                                libraryname = LibraryName.CREDIT_CLIP;
                                break;
                            case INTRO:
                                libraryname = LibraryName.INTRO_CLIP;
                                break;

                            case OUTRO:
                                libraryname = LibraryName.OUTRO_CLIP;
                                break;

                            case PHOTO:
                                libraryname = LibraryName.PHOTO;
                                break;

                            case CLIP:
                                libraryname = LibraryName.CLIP;
                                break;
                            
                            default:
                                break;
                        }
                        //Only retrieves the last modified time. 
                        //If this is a pattern or image, the generation of the thumbnail needs to calculate separately and then compared with this value.
                        if (libraryname != LibraryName.TITLE_CLIP
                            && libraryname != LibraryName.CREDIT_CLIP)
                        {
                            param.LastModifiedTime = GetValidDateTimeValue(item, LASTMODIFIEDTIME);
                        }

                        string strthumbnail = GetValidStringValue(item, THUMBNAIL);
                        if (string.IsNullOrEmpty(strthumbnail))
                        {
                            thumbNail = null;
                        }
                        else
                        {
                            thumbNail = SelfDefineConvert.ConvertStringToBitmapSource(strthumbnail);
                        }
                    }

                    boolSuccess = true;
                }
            }
            catch (Exception e)
            {
                Trace.Error("Clip Library DAL: Error when getting clip from the library.", e);
                throw;
            }

            return boolSuccess;
        }




        public bool AddItem(Guid guid, string name, string fullPath,BitmapSource thumbNail, TimeSpan duration, ClipParameters param)
        {
            return true;
        }

        /// <summary>
        /// Removes the whole clip element whose item has the given id, matched case-insensitively,
        /// and saves only if something was removed. Any thumbnail file is left on disk.
        /// </summary>
        public bool RemoveClip(string guid)
        {
            //Remove a clip by its full path
            bool boolClipRemove = false;

            try
            {
                // Selecting item.Parent makes Remove take out the clip element rather than just
                // its item.
                var c = from item in m_rootElement.Descendants(ITEM)
                        where string.Compare(GetValidStringValue(item, UNIQUEID), guid, true) == 0
                        select item.Parent;

                foreach (XElement clipItem in c)
                {
                    clipItem.Remove();
                    boolClipRemove = true;
                    // The loop stops right after the first removal, so the lazy query is not
                    // enumerated further over a changed tree, and duplicate ids remain.
                    break;
                }
            }
            catch (Exception e)
            {
                Trace.Error("Clip Library DAL: Error when removing clip from library.", e);
                throw;
            }
            finally
            {
                // Save the file back, which removes the file from the library.
                if (null != m_rootElement)
                {
                    // The save runs in finally but only when a clip was removed, so a failed
                    // search or an exception leaves the file as it was.
                    if (boolClipRemove)
                    {
                        m_rootElement.Save(m_libraryXmlFile);
                    }
                }
            }

            return boolClipRemove;
        }

        /// <summary>
        /// Saves the library
        /// </summary>
        public void Save()
        {
            try
            {
                // Writes the entire in-memory tree over the library file; errors are logged and
                // rethrown.
                m_rootElement.Save(m_libraryXmlFile);
            }
            catch (Exception e)
            {
                Trace.Error("Clip Library DAL: Error when save the clip library.", e);
                throw;
            }
        }

        /// <summary>
        /// Updates the information for a clip.
        /// </summary>
        public void UpdateClip(string guid, DateTime lastModifiedTime,BitmapSource thumbNail, TimeSpan duration)
        {
            // Stays false until an item has been changed, so the finally block writes only real
            // updates.
            bool needSaveXMLFile = false; // Set as true when attempting to save the XML file back.

            try
            {
                // Returning inside the try still runs the finally block, which skips saving
                // because the flag is false.
                if(m_rootElement==null)
                    return;

                var c = from item in m_rootElement.Descendants(ITEM)
                        where string.Compare(GetValidStringValue(item, UNIQUEID), guid, true) == 0
                        select item;
                // Finds items by case-insensitive id; only the first match is updated.
                foreach (XElement clipItem in c)
                {
                    // The thumbnail is stored as a string attribute, which the bitmap getters
                    // later turn back into an image. The time uses the round-trip "o" format, and
                    // the duration uses the TimeSpan default format, so 90 seconds is written as
                    // 00:01:30.
                    string str = SelfDefineConvert.ConvertBitmapSourceToString(thumbNail);
                    clipItem.SetAttributeValue(LASTMODIFIEDTIME, lastModifiedTime.ToString("o"));
                    clipItem.SetAttributeValue(THUMBNAIL, str);
                    clipItem.SetAttributeValue(DURATION, duration.ToString());
                    needSaveXMLFile = true;
                    break;
                }
            }
            finally
            {
                // Save the file back, which updates the file in the library.
                if (needSaveXMLFile && null!=m_rootElement)
                {
                    m_rootElement.Save(m_libraryXmlFile);
                }
            }
        }


        /// <summary>
        /// Move the item with guid to location after the item with guidAfter.
        /// </summary>
        /// <param name="guid">the guid of one item</param>
        /// <param name="guidAfter">the guid of other items</param>
        public void Move(string guid,string guidAfter)
        {
            throw new NotSupportedException("This method is not supported right now.");
        }
        /// <summary>
        /// 重命名剪辑库项
        /// </summary> 
        public bool Rename(string guid, string name,string newName)
        {
            // Empty or null arguments return false without touching the file.
            bool renamebool = false;
            if (string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(newName))
            {
                return renamebool;
            }
            #region 向xml中读出要rename的节点
            // On first use m_clipelement is reloaded from disk instead of reusing the
            // constructor's tree. If the version needs an update, it is replaced by an empty
            // document with no merge, and the save below then writes that empty document to the
            // file.
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();

                    var versionAttr = m_clipelement.Attribute(VERSION);
                    if (versionAttr != null && IsUpdateNeeded(versionAttr.Value))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)versionAttr);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At Rename ClipItem ",ex);
                    return renamebool;
                }
                // m_rootElement is pointed at the same tree so the getters and later edits see
                // this method's changes.
                m_rootElement = m_clipelement;
            }
            #endregion
            try
            {
                // Searches all clip descendants. Both the id and the current name must match
                // exactly and case-sensitively; if the id matches but the name differs, nothing is
                // renamed and false is returned.
                var c = from item in m_clipelement.Descendants(CLIP)
                        select item;

                foreach (XElement clipItem in c)
                {
                    // A clip without an item child makes itemElement null, so the next line throws
                    // and the method returns false.
                    XElement itemElement = clipItem.Element(ITEM);
                   
                    if (itemElement.Attribute(UNIQUEID).Value == guid && itemElement.Attribute(NAME).Value == name)
                    {
                        // modify the name attribute value of item element to newName.
                        itemElement.SetAttributeValue(NAME, newName);
                        renamebool = true;
                        break;
                    }
                }
                // The file is saved whether or not a match was found.
                m_clipelement.Save(m_libraryXmlFile);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the caller only sees false.
                Trace.Error("ClipLibraryDAL : failed to Rename At Rename ClipItem",ex);
            }
            return renamebool;
        }

        /// <summary>
        /// 添加一个剪辑库项
        /// </summary>
        /// <param name="item">要添加的剪辑库项</param>
        public bool AddClipItemToXmlRootElement(ClipItem item)
        {
            bool addBool = false;
            Guid guid = item.UniqueID;
            if (string.IsNullOrEmpty(guid.ToString()))
            {
                return addBool;
            }

            // The same first-use load as in Rename, including replacement by an empty document
            // when the version needs an update.
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();

                    var versionAttr = m_clipelement.Attribute(VERSION);
                    if (versionAttr != null && IsUpdateNeeded(versionAttr.Value))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)versionAttr);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At AddClipItemToxmlRootElement", ex);
                    return addBool;
                }
                m_rootElement = m_clipelement;
            }
            try
            {
                // Only "photo" or "clip" types are written here, so this method never creates
                // title, credit, intro or outro entries.
                string type = CLIP;
                if (item.LibraryType == LibraryName.PHOTO)
                {
                    type = PHOTO;
                }
                // The media file's write time is taken when the entry is added and stored in
                // round-trip "o" format.
                DateTime lastWriteTime = System.IO.File.GetLastWriteTime(item.FullPath);

                // The thumbnail image is written to disk before the XML entry is built, so if a
                // later step throws, the image stays on disk while no entry is added.
                string thumbnailPath=SaveClipLibraryItemThumbNail(item.ThumbNail, item.Name);
                // The duration is measured from the media file now rather than taken from the
                // ClipItem.
                var newClip = new XElement(CLIP, new XAttribute(TYPE, type)
                    , new XElement(ITEM, new XAttribute(UNIQUEID,item.UniqueID.ToString()),
                                            new XAttribute(NAME, item.Name),
                                            new XAttribute(FULLPATH, item.FullPath),
                                            new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType)),
                                            new XAttribute(DURATION, DirectShowUtil.GetVideoDuration(item.FullPath).ToString()),
                                            new XAttribute(LASTMODIFIEDTIME, lastWriteTime.ToString("o")),
                                            new XAttribute(THUMBNAILPATH, thumbnailPath)
                                            ));
  
                // AddFirst puts the newest entry at index 0. With entries A and B, adding C gives
                // C, A, B, so GetLibraryItemAt(0) returns C.
                m_clipelement.AddFirst(newClip);
                m_clipelement.Save(m_libraryXmlFile);

                addBool = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the method returns false and the entry is
                // not saved.
                Trace.Error("ClipLibraryDAL : fail to add item At  AddClipItemToXmlRootElement : ",ex);
            }

            return addBool;
        }

        /// <summary>
        /// 剪辑库中两项交换位置，目标项的上方
        /// </summary>
        /// <param name="strSourceUid"> 源剪辑库项id</param>
        /// <param name="strTargetUid">目标项id</param>
        public bool SwitchClipItemToRootElement(string strSourceUid,string strTargetUid)
        {
            bool switchbool = false;
            // Empty or null ids return false without loading anything.
            if (string.IsNullOrEmpty(strSourceUid) || string.IsNullOrEmpty(strTargetUid))
            {
                return switchbool;
            }
            //Checks and sees if element is null.
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();

                    var versionAttr = m_clipelement.Attribute(VERSION);
                    if (versionAttr != null && IsUpdateNeeded(versionAttr.Value))
                    {
                        Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)versionAttr);
                        m_clipelement = CreateXMLDoc();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At Switch ClipItemToxmlRootElement",ex);
                    return switchbool;
                }
                m_rootElement = m_clipelement;
            }

            try
            {
                XElement sourceElement = null;
                XElement targetElement = null;

                // Only direct clip children are scanned. Ids are compared exactly and
                // case-sensitively against the first item of each clip.
                var c = from item in m_clipelement.Elements(CLIP)
                        select item;

                foreach (XElement clipItem in c)
                {
                    XElement itemElement = clipItem.Element(ITEM);
                    if (itemElement.Attribute(UNIQUEID).Value == strSourceUid)
                    {
                        sourceElement = clipItem;
                    }
                    else if (itemElement.Attribute(UNIQUEID).Value == strTargetUid)
                    {
                        targetElement = clipItem;
                    }
                    else if (sourceElement !=null&& targetElement != null)
                    {
                        break;
                    }
                }

                // Because sourceElement still has a parent, AddBeforeSelf inserts a copy, and
                // Remove then deletes the original, which moves the clip. For A, B, C with source
                // C and target A, the result is C, A, B. If either id is missing, the null element
                // throws, the catch runs, and false is returned without saving.
                targetElement.AddBeforeSelf(sourceElement);
                sourceElement.Remove();
                m_clipelement.Save(m_libraryXmlFile);

                switchbool = true;
       
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                Trace.Error("ClipLibraryDAL: failed to switch clip item  At SwitchClipItemToRootElement",ex);
            }

            return switchbool;
        }

        /// <summary>
        /// 剪辑库中删除一个剪辑项
        /// </summary>
        /// <param name="strUid"> Uid of the ClipItem to delete</param>
        public bool RemoveClipItemToRootElement(string strUid)
        {
            bool bremoveok = false;
            if (string.IsNullOrEmpty(strUid))
            {
                return bremoveok;
            }

            // Unlike the other lazy loads, this one does no version check.
            if (m_clipelement == null)
            {
                try
                {
                    m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
                    m_clipelement = File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                }
                catch (Exception ex)
                {
                    Trace.Error("ClipLibraryDAL : Load xml file failed At Remove ClipItemToxmlRootElement", ex);
                    return bremoveok;
                }
                m_rootElement = m_clipelement;
            }

            try
            {
                XElement removeElement = null;
                string thumbnailPath = string.Empty;

                var c = from item in m_clipelement.Elements(CLIP)
                        select item;

                // Only the first clip whose item id matches exactly is taken; its thumbnailpath
                // attribute must exist, or the lookup throws.
                foreach (XElement clipItem in c)
                {
                    XElement itemElement = clipItem.Element(ITEM);
                    if (itemElement.Attribute(UNIQUEID).Value == strUid)
                    {
                       removeElement = clipItem;
                       thumbnailPath = itemElement.Attribute(THUMBNAILPATH).Value;

                       break;
                    }                 
                }
                // The thumbnail file is deleted before the element is removed. File.Delete does
                // not throw when the file is already gone, but other I/O errors end in the catch
                // with the entry still present.
                if (!string.IsNullOrEmpty(thumbnailPath))
                {
                    File.Delete(thumbnailPath);
                }

               // If no clip matched, removeElement is null, the call throws, and false is returned
               // without saving.
               removeElement.Remove();
               m_clipelement.Save(m_libraryXmlFile);

               bremoveok = true;


            }
            catch (Exception ex)
            {

                // The exception is logged and swallowed; the caller only sees false.
                Trace.Error("ClipLibraryDAL: failed to switch clip item  At RemoveClipItemToRootElement", ex);

            }

            return bremoveok;
        }



    }
}
