/*
 * Converts between library XML files, read through LINQ to XML, and the application's model
 * values. Typed attribute getters turn attribute text into numbers, times, sizes, colours, fonts
 * and enums. A missing or unparseable required attribute throws FormatException naming the
 * attribute, while the optional getter falls back to 0. GetTextAreas and SaveTextAreas form a
 * matching read/write pair for textarea child elements. CreateXMLDoc stamps a new root with the
 * running entry-assembly version, and IsUpdateNeeded compares a stored version string against that
 * same version. LibraryItemsCount and IsItemExists query m_rootElement for elements named
 * m_collectionElementName, so both fields must be set before those members give useful answers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Media;
using Calvirel.BrabeLor.Models;
using Calvirel.BrabeLor.Utils;
using System;

namespace Calvirel.BrabeLor.DAL
{
    /// <summary>
    /// Base DAL class for library xml file.
    /// Helps to load and save library file.
    /// </summary>
    public class LibraryXML
    {
        /* xml entities of library files */
        protected const string ROOT = "root";
        protected const string VERSION = "version";
        protected const string FULLPATH = "fullpath";
        protected const string NAME = "name";
        protected const string DESCRIPTION = "description";
        protected const string THUMBNAIL = "thumbnail";
        protected const string DURATION = "duration";
        /// <summary>
        /// Attribute that IsItemExists reads on every collection element and compares, ignoring
        /// case, with the guid it is given.
        /// </summary>
        protected const string UNIQUEID = "uniqueid";

        /// <summary>
        /// as TextArea file
        /// </summary>

        protected const string SOURCETYPE = "sourcetype";
        /// <summary>
        /// On a textarea element this holds the TextAreaType name as SaveTextAreas writes it, e.g.
        /// "Title"; loading lowercases it, so "title" and "TITLE" read the same.
        /// </summary>
        protected const string TYPE = "type";

        /// <summary>
        /// as template file.
        /// </summary>
        protected const string THUMBNAILPATH = "thumbnailpath";

        /// <summary>
        /// as TextArea and template file.
        /// </summary>
        protected const string MAXWIDTH = "maxwidth";
        protected const string UPDATE = "update";
        /// <summary>
        /// Name of each child element that SaveTextAreas appends and GetTextAreas reads back, one
        /// element per TextArea.
        /// </summary>
        protected const string TEXTAREA = "textarea";
        protected const string ANGLE = "angle";
        protected const string COLOR = "color";
        protected const string FONTFAMILY = "fontfamily";
        protected const string TEXTBODY = "textbody";
        protected const string FONTSIZE = "fontsize";
        /// <summary>
        /// The four bound attributes are each written as a double by SaveTextAreas, and all four
        /// are required when GetTextAreas loads an area.
        /// </summary>
        protected const string TEXTBOUNDX = "textboundx";
        protected const string TEXTBOUNDY = "textboundy";
        protected const string TEXTBOUNDHEIGHT = "textboundheight";
        protected const string TEXTBOUNDWIDTH = "textboundwidth";
        protected const string TEXTTYPE = "texttype";
        
        /// <summary>
        /// Root of the loaded library; LibraryItemsCount and IsItemExists search its descendants,
        /// and only the count checks it for null first.
        /// </summary>
        protected XElement m_rootElement;
        protected XElement m_clipelement;
        /// <summary>
        /// Element name that LibraryItemsCount and IsItemExists look for at any depth below
        /// m_rootElement.
        /// </summary>
        protected string m_collectionElementName;
        protected string m_libraryXmlFile;

        /// <summary>
        /// The file m_clipelement is loaded from and saved to, where it may differ from m_libraryXmlFile, the file of m_rootElement.
        /// </summary>
        protected string m_clipelementXmlFile;
        
        /// <summary>
        /// Cache behind PresentVersionKey; it stays empty when the version cannot be read, so the
        /// lookup is tried again on the next access.
        /// </summary>
        protected string m_presentVersionKey = string.Empty;
        protected string PresentVersionKey
        {
            get
            {
                if (string.IsNullOrEmpty(m_presentVersionKey))
                {
                    try
                    {
                        Assembly assembly = Assembly.GetEntryAssembly();
                        if (assembly != null)
                        {
                            AssemblyName assemblyName = assembly.GetName();
                            if (assemblyName != null)
                            {
                                m_presentVersionKey = assemblyName.Version.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.Warning("Library DAL: Failed to get the present version. ", ex);
                    }
                }
                return m_presentVersionKey;
            }
        }

        /// <summary>
        /// Same lookup as PresentVersionKey but uncached and returned as a Version, so
        /// IsUpdateNeeded can compare component by component; null when the version is unavailable.
        /// </summary>
        protected Version AssemblyVersion
        {
            get
            {
                try
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        AssemblyName assemblyName = assembly.GetName();
                        if (assemblyName != null)
                        {
                            return assemblyName.Version;
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    Trace.Warning("Library DAL: Failed to get the present version. ", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Check if the last application version key is smaller than present one.
        /// </summary>
        protected virtual bool IsUpdateNeeded(string version)
        {
            // A stored version that is null or empty never asks for an update.
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            
            try
            {
                // The Version constructor throws on text such as "abc" or a lone "1", because it
                // needs at least major.minor; the catch below turns that into false.
                Version origVersion = new Version(version);
                Version nowVersion = AssemblyVersion;

                if (origVersion != null && nowVersion != null)
                {
                    return (nowVersion > origVersion);
                }
                else
                {
                    // Reached when the running version is unavailable; the method then falls
                    // through to false.
                    Trace.Warning("Library DAL: Compare version, either v1 or v2 is null. ");
                }
            }
            catch (Exception ex)
            {
                Trace.Warning("Library DAL: Error comparing version to check if update is needed. ", ex);
            }

            return false;
        }

        #region Library xml convert

        /// <summary>
        /// Gets string values of the AttributeValue, returns empty if it's null.
        /// </summary>
        /// <param name="a">validate attribute value.</param>
        protected string GetValidString(object a)
        {
            // Lets a possibly null value be used as text without a null check: null gives "" and
            // anything else gives its ToString text.
            string s = string.Empty;
            if (a != null)
            {
                s = a.ToString();
            }
            return s;
        }

        /// <summary>
        /// Text that is not a GUID yields Guid.Empty instead of an error. Only FormatException is
        /// caught, so a null value lets the Guid constructor's ArgumentNullException escape.
        /// </summary>
        protected Guid ConvertToGuid(string value)
        {
            Guid guid = Guid.Empty;
            try
            {
                guid = new Guid(value);
            }
            catch (FormatException)
            {
                guid = Guid.Empty;
            }
            return guid;
        }

        /// <summary>
        /// Gets string value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected string GetValidStringValue(XElement node, string attributeName)
        {
            // Unlike the typed getters below, an attribute that exists but is empty is returned as
            // "" rather than rejected; only an absent attribute throws.
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null)
            {
                throw new FormatException(string.Format("LibraryXML: Getting string value. Invalid xml format, missing attribute {0}", attributeName));
            }
            return attr.Value;
        }

        /// <summary>
        /// Gets timespan value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected TimeSpan GetValidTimeSpanValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            // Here and in every typed getter below, an absent attribute and an empty value both
            // count as missing.
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting timespan value. Invalid xml format, missing attribute {0}", attributeName));
            }

            TimeSpan time;
            // Parsed with the current culture; "00:01:30" gives 90 seconds, while text like "abc"
            // is reported as a conversion failure, which has its own message, separate from the
            // missing-attribute one.
            if (!TimeSpan.TryParse(attr.Value, out time))
            {
                throw new FormatException(string.Format("LibraryXML: Getting timespan value. Failed to convert {0} {1} to timespan", attributeName, attr.Value));
            }

            return time;
        }


        /// <summary>
        /// Gets datetime value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected DateTime GetValidDateTimeValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting datetime value. Invalid xml format, missing attribute {0}", attributeName));
            }

            DateTime dt;
            // Parsed with the current culture, so the accepted day and month order follows the
            // machine's regional settings.
            if (!DateTime.TryParse(attr.Value, out dt))
            {
                throw new FormatException(string.Format("LibraryXML: Getting datetime value. Failed to convert {0} {1} to datetime", attributeName, attr.Value));
            }

            return dt;
        }

        /// <summary>
        /// Gets bool value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected bool GetValidBoolValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting bool value. Invalid xml format, missing attribute {0}", attributeName));
            }

            bool ret;
            // bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "yes",
            // which throw here.
            if (!bool.TryParse(attr.Value, out ret))
            {
                throw new FormatException(string.Format("LibraryXML: Getting bool value. Failed to convert {0} {1} to bool", attributeName, attr.Value));
            }

            return ret;
        }
        
        /// <summary>
        /// Gets double value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected double GetValidDoubleValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting double value. Invalid xml format, missing attribute {0}", attributeName));
            }

            double d = 0;
            // Invariant culture with NumberStyles.Float: "1.5" and "2e3" parse, while "1,5" and
            // "1,000" fail because Float allows no group separator, whatever the machine's
            // regional settings are.
            if (!double.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                throw new FormatException(string.Format("LibraryXML: Getting double value. Failed to convert {0} {1} to double", attributeName, attr.Value));
            }

            return d;            
        }

        /// <summary>
        /// Use this function for optional attributes to be compatible with old file.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected double GetOptionalValidDoubleValue(XElement node, string attributeName)
        {
            // Mirrors GetValidDoubleValue but never throws: absent, empty or unparseable text all
            // yield 0, so a caller cannot tell a stored 0 from a missing value.
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                return 0;
	        }

            double d = 0;
            if (!double.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return 0;
            }

            return d;            
        }

        /// <summary>
        /// Gets int value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected int GetValidIntValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting int value. Invalid xml format, missing attribute {0}", attributeName));
            }

            int n = 0;
            // Parsed with the current culture; text outside the Int32 range, e.g. "3000000000",
            // fails just like non-numeric text.
            if (!int.TryParse(attr.Value, out n))
            {
                throw new FormatException(string.Format("LibraryXML: Getting int value. Failed to convert {0} {1} to int", attributeName, attr.Value));
            }

            return n;
        }

        /// <summary>
        /// Gets size value of attribute value,throws exception if it's null or failed to convert.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected System.Windows.Size GetValidSizeValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting size value. Invalid xml format, missing attribute {0}", attributeName));
            }

            System.Windows.Size ret = System.Windows.Size.Empty;
            try
            {
                // Size.Parse expects "width,height", e.g. "640,480", or "Empty"; any exception it
                // raises, including one for a negative size, is rethrown as FormatException naming
                // the attribute.
                ret = System.Windows.Size.Parse(attr.Value);
            }
            catch (Exception)
            {
                throw new FormatException(string.Format("LibraryXML: Getting size value. Failed to convert {0} {1} to size", attributeName, attr.Value));
            }
            return ret;
        }

        /// <summary>
        /// Gets Point value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected System.Windows.Point GetValidPointValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting point value. Invalid xml format, missing attribute {0}", attributeName));
            }

            System.Windows.Point ret = new System.Windows.Point();
            try
            {
                // Point.Parse expects "x,y", e.g. "10,20"; every exception it raises becomes a
                // FormatException naming the attribute.
                ret = System.Windows.Point.Parse(attr.Value);
            }
            catch (Exception)
            {
                throw new FormatException(string.Format("LibraryXML: Getting point value. Failed to convert {0} {1} to point", attributeName, attr.Value));
            }
            return ret;
        }

        /// <summary>
        /// Gets Volume value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected byte GetValidVolumeValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting volume value. Invalid xml format, missing attribute {0}", attributeName));
            }

            byte vol = 0;
            // A volume is a byte, so only 0 to 255 parse; "300" or "-1" fail and throw.
            if (!byte.TryParse(attr.Value, out vol))
            {
                throw new FormatException(string.Format("LibraryXML: Getting volume value. Failed to convert {0} {1} to byte", attributeName, attr.Value));
            }

            return vol;
        }

        /// <summary>
        /// Gets Fadein out value of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected SoundFadeInOut GetValidFadeValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting fade value. Invalid xml format, missing attribute {0}", attributeName));
            }

            SoundFadeInOut fade = SoundFadeInOut.None;
            int val = 0;
            // The text must first be an integer in the current culture; the enum is then taken
            // from that number, not from a member name.
            if (!int.TryParse(attr.Value, out val))
            {
                throw new FormatException(string.Format("LibraryXML: Getting fade value. Failed to convert {0} {1} to SoundFadeInOut", attributeName, attr.Value));
            }
            try
            {
                // An enum cast does not check that val names a SoundFadeInOut member, so any
                // integer in the attribute is accepted as it stands.
                fade = (SoundFadeInOut)val;
            }
            catch (Exception)
            {
                throw new FormatException(string.Format("LibraryXML: Converting fade value. Failed to convert {0} {1} to SoundFadeInOut", attributeName, attr.Value));
            }

            return fade;
        }

        /// <summary>
        /// Gets Color brush of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected SolidColorBrush GetValidColorBrushValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting color brush value. Invalid xml format, missing attribute {0}", attributeName));
            }

            Color color = Colors.Black;
            try
            {
                // Named colours and hex forms such as "#FF000000", the form SaveTextAreas writes,
                // are accepted. A FormatException from the conversion is rewrapped with the
                // attribute name, and other exception types pass through unchanged.
                color = (Color)ColorConverter.ConvertFromString(attr.Value);
            }
            catch (FormatException)
            {
                throw new FormatException(string.Format("LibraryXML: Getting color brush value. Failed to convert {0} {1} to color", attributeName, attr.Value));
            }

            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Gets font family of attribute value,throws exception if it's null.
        /// </summary>
        /// <param name="node">xml file node.</param>
        /// <param name="attributeName">library attribute key name.</param>
        protected FontFamily GetValidFontFamilyValue(XElement node, string attributeName)
        {
            XAttribute attr = node.Attribute(attributeName);
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new FormatException(string.Format("LibraryXML: Getting font famliy value. Invalid xml format, missing attribute {0}", attributeName));
            }

            FontFamily fontFamily = null;
            try
            {
                // The family is built from the stored name as given, e.g. "Arial", the same text
                // SaveTextAreas takes from FontFamily.Source.
                fontFamily = new FontFamily(attr.Value);
            }
            catch (ArgumentNullException)
            {
                throw new FormatException(string.Format("LibraryXML: Getting font famliy value. Failed to convert {0} {1} to font famliy", attributeName, attr.Value));
            }

            return fontFamily != null ? fontFamily : new FontFamily();
        }


        /// <summary>
        /// Reads each direct textarea child of element, not deeper descendants, into a TextArea,
        /// keeping document order. Returns null, not an empty list, when there are no textarea
        /// children, so callers must check for null. Every attribute except maxwidth is required,
        /// and the first missing or malformed one throws FormatException and abandons the whole
        /// read.
        /// </summary>
        protected List<TextArea> GetTextAreas(XElement element)
        {
            List<TextArea> list = null;

            IEnumerable<XElement> areaNodes = element.Elements(TEXTAREA);
            if (areaNodes == null)
            {
                return list;
            }

            TextArea area;
            foreach (XElement areaNode in areaNodes)
            {
                // Created lazily so that the no-textarea case keeps its null result.
                if (null == list)
                {
                    list = new List<TextArea>();
                }

                area = new TextArea();

                area.Angle = GetValidDoubleValue(areaNode, ANGLE);
                area.Color = GetValidColorBrushValue(areaNode, COLOR);
                area.Font = GetValidFontFamilyValue(areaNode, FONTFAMILY);
                area.FontSize = GetValidDoubleValue(areaNode, FONTSIZE);
                area.TextBody = GetValidStringValue(areaNode, TEXTBODY);
                area.TextBoundX = GetValidDoubleValue(areaNode, TEXTBOUNDX);
                area.TextBoundY = GetValidDoubleValue(areaNode, TEXTBOUNDY);
                area.TextBoundWidth = GetValidDoubleValue(areaNode, TEXTBOUNDWIDTH);
                area.TextBoundHeight = GetValidDoubleValue(areaNode, TEXTBOUNDHEIGHT);
                // TYPE must be present, since GetValidStringValue throws without it, but an empty
                // or unknown value still becomes Content.
                area.Type = ConvertStringToTextAreaType(GetValidStringValue(areaNode, TYPE));

                //maxwidth is optional.
                area.TextMaxWidth = GetOptionalValidDoubleValue(areaNode, MAXWIDTH);

                list.Add(area);
            }

            return list;
        }

        /// <summary>
        /// Counterpart of GetTextAreas: appends one textarea child per area in list order, under
        /// the attribute names GetTextAreas requires. Existing children are left in place, so
        /// saving twice into the same element leaves both sets. areas and each area's Color and
        /// Font are dereferenced, so none may be null.
        /// </summary>
        protected void SaveTextAreas(XElement element, List<TextArea> areas)
        {
            XElement areaNode;

            foreach (TextArea area in areas)
            {
                areaNode = new XElement(TEXTAREA);

                // Doubles passed as objects are formatted by LINQ to XML in XML's
                // culture-independent form, which the invariant parse in GetValidDoubleValue reads
                // back.
                areaNode.SetAttributeValue(ANGLE, area.Angle);
                // Written as "#AARRGGBB" text, e.g. "#FF000000" for opaque black, which the
                // ColorConverter in GetValidColorBrushValue accepts.
                areaNode.SetAttributeValue(COLOR, area.Color.Color.ToString());
                areaNode.SetAttributeValue(FONTFAMILY, area.Font.Source);
                areaNode.SetAttributeValue(TEXTBODY, area.TextBody);
                areaNode.SetAttributeValue(FONTSIZE, area.FontSize);
                areaNode.SetAttributeValue(TEXTBOUNDHEIGHT, area.TextBoundHeight);
                areaNode.SetAttributeValue(TEXTBOUNDWIDTH, area.TextBoundWidth);
                areaNode.SetAttributeValue(TEXTBOUNDX, area.TextBoundX);
                areaNode.SetAttributeValue(TEXTBOUNDY, area.TextBoundY);
                // The enum member name is written, e.g. "Director", and
                // ConvertStringToTextAreaType matches it ignoring case on load.
                areaNode.SetAttributeValue(TYPE, area.Type.ToString());

                // Written every time, even when 0, though GetTextAreas treats it as optional.
                areaNode.SetAttributeValue(MAXWIDTH, area.TextMaxWidth.ToString(CultureInfo.InvariantCulture));

                element.Add(areaNode);
            }
        }

        /// <summary>
        /// Converts a type name ("title", "director", case-insensitive) to its type.
        /// Any other value is treated as content.
        /// </summary>
        protected TextAreaType ConvertStringToTextAreaType(string v)
        {
            // Default for null, empty and unrecognised text; e.g. "subtitle" loads as Content.
            TextAreaType type = TextAreaType.Content;

            if (string.IsNullOrEmpty(v))
            {
                return type;
            }

            switch (v.ToLower())
            {
                case "title":
                    type = TextAreaType.Title;
                    break;
                case "director":
                    type = TextAreaType.Director;
                    break;
                default:
                    break;
            }

            return type;
        }

        /// <summary>
        /// Very specific to TextSupport. This is to convert int to its type.
        /// </summary>
        protected TextSupportType ConvertIntToTextSupportType(int v)
        {
            // An enum cast keeps any integer, including one with no named member, so v comes back
            // as the same number.
            TextSupportType type = TextSupportType.Separated;
            try
            {
                type = (TextSupportType)v;
            }
            catch (Exception) { }
            return type;
        }

        /// <summary>
        /// Gives the enum's underlying number, so storing it and passing it to
        /// ConvertIntToTextSupportType restores the same member.
        /// </summary>
        protected int ConvertTextSupportTypeToInt(TextSupportType type)
        {
            int t = 0;

            try
            {
                t = (int)type;
            }
            catch (Exception) { }

            return t;
        }

        /// <summary>
        /// Very specific to SourceType. This is to convert int to its type.
        /// </summary>
        protected SourceType ConvertIntToSourceType(int v)
        {
            // As with the other int converters, the cast keeps any integer, named or not.
            SourceType type = SourceType.Internal;
            try
            {
                type = (SourceType)v;
            }
            catch (Exception) { }
            return type;
        }

        /// <summary>
        /// Counterpart of ConvertIntToSourceType; the number written here reads back as the same
        /// member.
        /// </summary>
        protected int ConvertSourceTypeToInt(SourceType type)
        {
            int t = 0;

            try
            {
                t = (int)type;
            }
            catch (Exception) { }

            return t;
        }

        /// <summary>
        /// very specific to convert a int to a graphic location;
        /// </summary>
        protected GraphicLocation ConvertIntToGraphicLocation(int l)
        {
			// The cast keeps any integer, so an unnamed value is returned as that number rather
			// than as this default.
			GraphicLocation place = GraphicLocation.Continue;
            try
            {
                place = (GraphicLocation)l;
            }
            catch
            { }
            return place;
        }

        /// <summary>
        /// Counterpart of ConvertIntToGraphicLocation; the number round-trips to the same member.
        /// </summary>
        protected int ConvertGraphicLocationToInt(GraphicLocation type)
        {
            int t = 0;

            try
            {
                t = (int)type;
            }
            catch { }

            return t;
        }

        /// <summary>
        /// Library name.
        /// </summary>
        protected LibraryName ConvertStringToLibraryName(string v)
        {
            // v must not be null, because ToLower is called on it directly. Matching ignores case,
            // and an unrecognised name yields LibraryName.None. Note that "photo" and "tlphoto"
            // map to the plural Photos members, and "transition" maps to TransitionGeneric.
            LibraryName name = LibraryName.None;
            switch (v.ToLower())
            {
                case "clips":
                    name = LibraryName.Clips;
                    break;
                case "graphics":
                    name = LibraryName.Graphics;
                    break;
                case "movies":
                    name = LibraryName.Movies;
                    break;
                case "music":
                    name = LibraryName.Music;
                    break;
                case "photo":
                    name = LibraryName.Photos;
                    break;
                case "sfx":
                    name = LibraryName.SFX;
                    break;
                case "tlclips":
                    name = LibraryName.TLClips;
                    break;
                case "tlgraphics":
                    name = LibraryName.TLGraphics;
                    break;
                case "tlmusic":
                    name = LibraryName.TLMusic;
                    break;
                case "tlphoto":
                    name = LibraryName.TLPhotos;
                    break;
                case "tlsfx":
                    name = LibraryName.TLSFX;
                    break;
                case "tltransition":
                    name = LibraryName.TLTransitionGeneric;
                    break;
                case "transition":
                    name = LibraryName.TransitionGeneric;
                    break;
                case "title":
                    name = LibraryName.Title;
                    break;
                case "tltitle":
                    name = LibraryName.TLTitle;
                    break;
                case "credit":
                    name = LibraryName.Credit;
                    break;
                case "tlcredit":
                    name = LibraryName.TLCredit;
                    break;
            }

            return name;
        }

        protected XElement CreateXMLDoc()
        {
            // A new library starts as a bare root whose version attribute holds PresentVersionKey,
            // which is empty if the running version could not be read.
            XElement rootElementXML = new XElement(ROOT, new XAttribute(VERSION, PresentVersionKey));

            return rootElementXML;
        }
        #endregion Library xml convert

        /// <summary>
        /// Counts elements named m_collectionElementName at any depth under m_rootElement, and
        /// gives 0 when no root is loaded. An exception during the query is logged and rethrown,
        /// not turned into 0.
        /// </summary>
        public int LibraryItemsCount
        {
            get
            {
                if (m_rootElement == null)
                {
                    return 0;
                }

                int ret = 0;
                try
                {
                    IEnumerable<XElement> result = from c in m_rootElement.Descendants(m_collectionElementName) select c;
                    ret = result.Count<XElement>();
                }
                catch (Exception ex)
                {
                    Trace.Error("LibarryXML: Error when getting the item count from the library.", ex);
                    throw;
                }

                return ret;
            }
        }
        /// <summary>
        /// Tells whether any collection element's uniqueid equals guid ignoring case, so upper- and
        /// lower-case GUID text match. m_rootElement must be set, since it is not checked here.
        /// Count walks every element even after a match, and any collection element lacking a
        /// uniqueid attribute makes GetValidStringValue throw FormatException.
        /// </summary>
        public bool IsItemExists(string guid)
        {
            IEnumerable<XElement> result = from c in m_rootElement.Descendants(m_collectionElementName)
                                           where string.Compare(GetValidStringValue(c, UNIQUEID), guid, true) == 0
                                           select c;
            return result.Count<XElement>() > 0;            
        }
    }
}
