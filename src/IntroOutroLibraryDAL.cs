/*
 * Keeps the intro and outro clip entries of the clip library XML file, and supplies the data for
 * the built-in intro and outro movies. The shared instance loads the library file into
 * m_clipelement when it is constructed. If that load failed, AddIntroOutroItemToRootElement loads
 * it again; it then appends a clip element holding one item child and writes the whole tree back
 * to the same file. GetIntro and GetOutro never touch the XML: they fill their ref arguments from
 * the intro and outro movie files that Folders points to.
 */
using System;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;

namespace Calvirel.BrabeLor.DAL
{
   /// <summary>
   /// Clip,which will be played at the head or end of the video
   /// </summary>
   public class IntroOutroLibraryDAL:LibraryXML
   {
       /// <summary>
       /// element names
       /// </summary>
       private const string TITLE = "title";
       private const string CREDIT = "credit";
       private const string ITEM = "item";
       private const string TEXTAREAS = "textareas";
       private const string CLIP = "clip";
       private const string INTRO = "intro";
       private const string OUTRO = "outro";
       private const string LASTMODIFIEDTIME = "lastmodifiedtime";

       /// <summary>
       /// Created on the first GetInstance call and returned by every later one.
       /// </summary>
       private static IntroOutroLibraryDAL m_dal;

       /// <summary>
       /// get instance
       /// </summary>
       /// <returns>the shared instance</returns>
       public static IntroOutroLibraryDAL GetInstance()
       {
           if (m_dal == null)
           {
               m_dal = new IntroOutroLibraryDAL();
           }
           return m_dal;
       }

       /// <summary>
       /// the GUID of Intro IntroOutroItem
       /// </summary>
       private readonly Guid IntroGUID = new Guid("{D6BDEC11-A4BD-4baf-82EE-21066B2665EA}");

       /// <summary>
       /// the GUID of Outro IntroOutroItem
       /// </summary>
       private readonly Guid OutroGUID = new Guid("{2B17CBEF-99F0-4577-ADF6-5D46FA25A465}");

       /// <summary>
       /// Constructor
       /// </summary>
       public IntroOutroLibraryDAL()
       {
           try
           {
               m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
               // A missing file starts an empty library from CreateXMLDoc rather than failing;
               // nothing in this constructor saves it.
               m_clipelement = System.IO.File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
           }
           catch (Exception ex)
           {
               // left unloaded: the next add loads the file again, and does not save over it while it fails.
               Trace.Warning("IntroOutro Library DAL: Error loading library xml file.", ex);
           }
       }

       /// <summary>
       /// Get introItem
       /// </summary>
       public bool GetIntro(ref Guid uniqueID, ref string name, ref string fullPath, ref BitmapSource thumbNail, ref TimeSpan duration)
       {
           // The ref arguments are assigned in order, so when a later step throws, name and
           // uniqueID have already changed. Any failure is logged and turned into an
           // ApplicationException carrying a localized message, so the method either returns true
           // or throws; it never returns false.
           try
           {
               name = "Intro";
               uniqueID = IntroGUID;
               fullPath = Folders.GetMovieIntroFilePath();
               // The intro thumbnail is taken from the frame at zero.
               thumbNail = Images.GetVideoThumbnail(fullPath,TimeSpan.Zero);
               duration = DirectShowUtil.GetVideoDuration(fullPath);
           }
           catch (Exception ex)
           {
               Trace.Warning("IntroOutro Library DAL: Error getting the intro file.", ex);
               throw new ApplicationException(Properties.Resources.MSG_IntroLoadFail);
           }
           return true;
       }

       /// <summary>
       /// Get outroItem
       /// </summary>
       public bool GetOutro(ref Guid uniqueID, ref string name, ref string fullPath, ref BitmapSource thumbNail, ref TimeSpan duration)
       {
           try
           {
               name = "Outro";
               uniqueID = OutroGUID;
               fullPath = Folders.GetMovieOutroFilePath();
               // The outro thumbnail is taken two seconds in, unlike the intro's frame at zero.
               thumbNail = Images.GetVideoThumbnail(fullPath,TimeSpan.FromSeconds(2));
               duration = DirectShowUtil.GetVideoDuration(fullPath);
           }
           catch (Exception ex)
           {
               Trace.Warning("IntroOutro Library DAL: Error getting the outro file.", ex);
               throw new ApplicationException(Properties.Resources.MSG_OutroLoadFail);
           }
           return true;
       }

       /// <summary>
       /// add IntroOutroItem
       /// </summary>
       public bool AddIntroOutroItemToRootElement(ClipItem item)
       {
           bool success = false;
           // The path is refreshed on every call, before the null check, so the save below goes to
           // whatever file Folders names at that moment.
           m_libraryXmlFile = Folders.GetClipLibraryXMLFile();

           if(item==null)
           {
              return success;
           }
         
           // Only reached when the constructor or an earlier call left the tree unloaded; a load
           // failure here returns false without touching the file.
           if(m_clipelement == null)
           {
               try
               {
                   m_libraryXmlFile = Folders.GetClipLibraryXMLFile();
                   m_clipelement = System.IO.File.Exists(m_libraryXmlFile) ? XElement.Load(m_libraryXmlFile) : CreateXMLDoc();
                   XAttribute attr = m_clipelement.Attribute(VERSION);
                   // IsUpdateNeeded in this class always returns false, so a loaded file is kept
                   // whatever its version attribute says.
                   if (attr != null && IsUpdateNeeded(attr.Value))
                   {
                       Trace.Warning("the version of clip library Xml file  {0}  is incorrect.", (string)attr);
                       m_clipelement = CreateXMLDoc();
                   }
               }
               catch (Exception ex)
               {
                   Trace.Error("IntroOutroLibraryDal: failed to load xml file At AddIntroOutroToRootElement", ex);
                   return success;
               }
            }
         
           try
           {
               string type = INTRO;
               // Any library type other than IntroLibrary is stored as outro.
               if (item.LibraryType != LibraryName.IntroLibrary)
               {
                   type = OUTRO;
               }
               DateTime lastModified = System.IO.File.GetLastWriteTime(item.FullPath);
               string thumbNailPath = SaveClipLibraryItemThumbNail(item.ThumbNail, item.Name);
               // The last write time uses the round-trip "o" format so it can be parsed back
               // exactly, and the duration is measured from the file itself rather than taken from
               // the item.
               XElement element = new XElement(CLIP,
                   new XAttribute(TYPE, type),
                   new XElement(ITEM,
                      new XAttribute(UNIQUEID, item.UniqueID.ToString()),
                      new XAttribute(NAME, item.Name),
                      new XAttribute(FULLPATH, item.FullPath),
                      new XAttribute(SOURCETYPE, ConvertSourceTypeToInt(item.SourceType)),
                      new XAttribute(DURATION, DirectShowUtil.GetVideoDuration(item.FullPath).ToString()),
                      new XAttribute(LASTMODIFIEDTIME, lastModified.ToString("o")),
                      new XAttribute(THUMBNAILPATH, thumbNailPath),
                      new XElement(TEXTAREA)));
               // Appended at the end of the root, so entries keep insertion order. A save failure
               // is logged and reported as false, but the element stays in the in-memory tree.
               m_clipelement.Add(element);
               m_clipelement.Save(m_libraryXmlFile);
               success = true;
           }
           catch (Exception ex)
           {
               Trace.Error("ClipLibrary fail to Add the TitleItem to Xml Element,Error : ", ex);
           }
           return success;
       }

        protected override bool IsUpdateNeeded(string version)
        {
            return false;
        }

       /// <summary>
       /// Save clip item thumbnail
       /// </summary>
       public string SaveClipLibraryItemThumbNail(BitmapSource itemThumbNailSource, string itemName)
       {
           // The image is written to the path built from the item name, and the same path is built
           // again for the return value, which is stored as the item's thumbnail path. A
           // conversion or save failure throws out of this method; AddIntroOutroItemToRootElement
           // catches it and returns false.
           using (System.Drawing.Image image = SelfDefineConvert.ConvertBitmapSourceToImage(itemThumbNailSource))
           {
               image.Save(Folders.CreatClipLibraryThumbNailPath(itemName));
           }
           return Folders.CreatClipLibraryThumbNailPath(itemName);
       }
   }
}
