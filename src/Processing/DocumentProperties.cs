/*
 * Pulls metadata such as author, title, dates and counts out of five document formats into one
 * flat object of nullable properties, where null means the source gave no value. The file
 * constructor opens a file and picks one public ReadFrom method by format. Each of those methods
 * first clears every property by reflection, then fills what its format offers, and clears again
 * before rethrowing if reading fails. Compound Office and SolidWorks files go through a
 * structured-storage walk that hands each property set stream to a callback for that format.
 * OpenXml and OpenDocument packages go through a zip walk that feeds chosen XML entries to element
 * handlers, and PDFs are read from their info dictionary.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using ForensicLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text.pdf;
using NPOI.HPSF;
using NPOI.HPSF.Wellknown;
using NPOI.POIFS.FileSystem;
using Array = System.Array;

namespace Processing
{
    /// <summary>
    /// Holds the metadata of one document. An instance reflects only the last ReadFrom call,
    /// because each call resets all properties before it reads.
    /// </summary>
    public class DocumentProperties
    {
        /// <summary>
        /// Kept in lower case because zip entry names are trimmed and lower-cased before they are
        /// compared with this list, so a package entry "docProps/app.xml" still matches.
        /// </summary>
        private const string AppFilename = @"docprops/app.xml";
        /// <summary>
        /// Lower-case like AppFilename so that it matches the normalised entry name; read with the
        /// same element handler as the app entry.
        /// </summary>
        private const string CoreFilename = @"docprops/core.xml";
        /// <summary>
        /// Name of the OpenDocument metadata entry, matched against the trimmed, lower-cased zip
        /// entry names.
        /// </summary>
        private const string OpenDocumentMetaFilename = @"meta.xml";
        /// <summary>
        /// Property id looked up in the document summary set to fill Status; it is passed to
        /// GetProperty like the library's PropertyIDMap ids.
        /// </summary>
        private const int ContentStatusPropertyId = 0x1B;

        /// <summary>
        /// Creates an empty instance with every property null; callers then fill it through one of
        /// the public ReadFrom methods.
        /// </summary>
        public DocumentProperties()
        {
        }

        /// <summary>
        /// Opens the file and dispatches on the format; the using block disposes the stream after
        /// the reader returns or throws.
        /// </summary>
        public DocumentProperties(string filename, DocumentFormat format)
        {
            using (FileStream stream = CommonVars.OpenFile(filename))
                switch (format)
                {
                    case DocumentFormat.Office2003:
                        ReadFromOffice2003Document(stream);
                        break;
                    case DocumentFormat.SolidWorks:
                        ReadFromSolidWorksDocument(stream);
                        break;
                    case DocumentFormat.OpenXml:
                        ReadFromOpenXmlDocument(stream);
                        break;
                    case DocumentFormat.OpenDocument:
                        ReadFromOpenDocument(stream);
                        break;
                    case DocumentFormat.Pdf:
                        ReadFromPdfDocument(stream);
                        break;
                    default:
                        // Formats without a reader here are rejected rather than leaving an empty
                        // object that would look like a document with no metadata.
                        throw new ArgumentException();
                }
        }

        /// <summary>
        /// Separator placed between items in CustomData by AddCustomDataItem. It is a field, not a
        /// property, so Clear and ToString leave it out.
        /// </summary>
        public static readonly string CustomDataItemsDelimiter = "|";

        /// <summary>
        /// Gets the author of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// Gets the title of the <see cref="DocumentProperties"/>.
        /// </summary>        
        public string Title { get; private set; }

        /// <summary>
        /// Gets the subject of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Subject { get; private set; }

        /// <summary>
        /// Gets the category of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets the company of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Company { get; private set; }

        /// <summary>
        /// Gets the keywords of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Keywords { get; private set; }

        /// <summary>
        /// Gets the comments of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Comments { get; private set; }

        /// <summary>
        /// Gets the status of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// Gets the creation dateTime of the <see cref="DocumentProperties"/>.
        /// </summary>
        public FormattedDateTime Created { get; private set; }

        /// <summary>
        /// Gets the modified dateTime of the <see cref="DocumentProperties"/>.
        /// </summary>
        public FormattedDateTime Modified { get; private set; }

        /// <summary>
        /// Gets who saved this document last.
        /// </summary>
        [DisplayName("Last Modified By")]
        public string LastModifiedBy { get; private set; }

        /// <summary>
        /// Gets <see cref="DocumentProperties"/> last saved revision number.
        /// </summary>
        public string Revision { get; private set; }

        /// <summary>
        /// Returns links dirty status of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Links Dirty")]
        public bool? LinksDirty { get; private set; }

        /// <summary>
        /// Returns manager of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Manager { get; private set; }

        /// <summary>
        /// Returns scale of the <see cref="DocumentProperties"/>.
        /// </summary>
        public bool? Scale { get; private set; }

        /// <summary>
        /// Returns multimedia clip count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Multimedia Clip Count")]
        public int? MmClipCount { get; private set; }

        /// <summary>
        /// Returns hidden slide count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Hidden Slide Count")]
        public int? HiddenSlideCount { get; private set; }

        /// <summary>
        /// Returns note count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Note Count")]
        public int? NoteCount { get; private set; }

        /// <summary>
        /// Returns slide count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Slide Count")]
        public int? SlideCount { get; private set; }

        /// <summary>
        /// Returns paragraph count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Paragraph Count")]
        public int? ParagraphCount { get; private set; }

        /// <summary>
        /// Returns line count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Line Count")]
        public int? LineCount { get; private set; }

        /// <summary>
        /// Gets byte count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Byte Count")]
        public int? ByteCount { get; private set; }

        /// <summary>
        /// Gets document presentation format of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Presentation Format")]
        public string PresentationFormat { get; private set; }

        /// <summary>
        /// Returns character code set of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Code Page")]
        public int? CodePage { get; private set; }
        /// <summary>
        /// Security setting as an integer: taken from the summary set's security id in compound
        /// files, or from the DocSecurity element in OpenXml; null when absent or not numeric.
        /// </summary>
        public int? Security { get; private set; }

        /// <summary>
        /// Gets application name of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Application Name")]
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Gets character count of the <see cref="DocumentProperties"/>
        /// </summary>
        [DisplayName("Char Count")]
        public int? CharCount { get; private set; }

        /// <summary>
        /// Gets word count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Word Count")]
        public int? WordCount { get; private set; }

        /// <summary>
        /// Gets page count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Page Count")]
        public int? PageCount { get; private set; }

        /// <summary>
        /// Gets last print dateTime of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Last Printed")]
        public FormattedDateTime LastPrinted { get; private set; }

        /// <summary>
        /// Gets who printed this document last.
        /// </summary>
        [DisplayName("Last Printed By")]
        public string LastPrintedBy { get; private set; }

        /// <summary>
        /// Gets edit time of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Edit Time")]
        public TimeSpan? EditTime { get; private set; }

        /// <summary>
        /// Gets template-name of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Template { get; private set; }

        /// <summary>
        /// Gets template filename of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Template Filename")]
        public string TemplateFilename { get; private set; }

        /// <summary>
        /// Returns character with spaces count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Char With Spaces Count")]
        public int? CharWithSpacesCount { get; private set; }

        /// <summary>
        /// Returns whether document is shared of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Shared Doc")]
        public bool? SharedDoc { get; private set; }

        /// <summary>
        /// Gets application version of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Application Version")]
        public string ApplicationVersion { get; private set; }

        /// <summary>
        /// Gets links up to date boolean of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Links Up To Date")]
        public bool? LinksUpToDate { get; private set; }

        /// <summary>
        /// Gets hyperlinks changed boolean of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Hyperlinks Changed")]
        public bool? HyperlinksChanged { get; private set; }

        /// <summary>
        /// Gets producer application of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Producer Application")]
        public string ProducerApplication { get; private set; }

        /// <summary>
        /// Returns last save name of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Last Save Name")]
        public string LastSaveName { get; private set; }

        /// <summary>
        /// Returns last save path of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Last Save Path")]
        public string LastSavePath { get; private set; }

        /// <summary>
        /// Gets object count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Object Count")]
        public int? ObjectCount { get; private set; }

        /// <summary>
        /// Gets embedded object count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Ole Object Count")]
        public int? OleObjectCount { get; private set; }

        /// <summary>
        /// Gets table count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Table Count")]
        public int? TableCount { get; private set; }

        /// <summary>
        /// Gets cell count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Cell Count")]
        public int? CellCount { get; private set; }

        /// <summary>
        /// Gets image count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Image Count")]
        public int? ImageCount { get; private set; }

        /// <summary>
        /// Gets draw count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Draw Count")]
        public int? DrawCount { get; private set; }

        /// <summary>
        /// Gets frame count of the <see cref="DocumentProperties"/>.
        /// </summary>
        [DisplayName("Frame Count")]
        public int? FrameCount { get; private set; }

        /// <summary>
        /// Gets language of the <see cref="DocumentProperties"/>.
        /// </summary>
        public string Language { get; private set; }

        /// <summary>
        /// Gets user custom data items, separated by <see cref="CustomDataItemsDelimiter"/>.
        /// </summary>
        [DisplayName("Custom Data")]
        public string CustomData { get; private set; }

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        public void Clear()
        {
            // Every public property is a reference or nullable type, so setting null is valid for
            // each and marks it as not present.
            PropertyInfo[] properties = typeof (DocumentProperties).GetProperties();
            foreach (PropertyInfo property in properties) property.SetValue(this, null, null);
        }

        /// <summary>
        /// Compound Office files: every property set stream found is passed to ReadSummary whatever
        /// its name, which itself tells summary from document summary sets.
        /// </summary>
        public void ReadFromOffice2003Document(Stream docStream)
        {
            ReadFromStructuredDocument(
                docStream,
                (propertySet, name) =>
                    {
                        ReadSummary(propertySet);
                    });
        }

        /// <summary>
        /// SolidWorks files: a stream named SummaryInfo gets special handling into CustomData and
        /// the last-save fields; other streams are used only if they are a standard summary set.
        /// </summary>
        public void ReadFromSolidWorksDocument(Stream docStream)
        {
            ReadFromStructuredDocument(
                docStream,
                (propertySet, name) =>
                    {
                        // The name comparison is exact and case-sensitive, so only a stream named
                        // exactly SummaryInfo takes this branch.
                        if (string.Equals(name, @"SummaryInfo"))
                        {
                            Property[] properties = propertySet.Properties;
                            // The loop looks at properties 0, 2, 4 and so on, skipping each odd
                            // index.
                            for (int i = 0; i < properties.Length; i += 2)
                            {
                                Property property = properties[i];
                                if (property.Value != null)
                                {
                                    string value = property.Value.ToString();

                                    if (value.Length > 0)
                                    {
                                        // When ToString returns the type name, the value has no
                                        // readable text form, so it is not added to CustomData.
                                        if (value != property.Value.GetType().ToString())
                                            AddCustomDataItem(value);
                                    }

                                    // Once a path has been accepted, later string values no longer
                                    // change the last-save fields.
                                    if (LastSavePath == null)
                                    {
                                        if (property.Value is string)
                                        {
                                            // The first string seen becomes the candidate name and
                                            // the next becomes the candidate path.
                                            if (LastSaveName == null)
                                            {
                                                LastSaveName = value;
                                            }
                                            else
                                            {
                                                LastSavePath = value;
                                                // A non-empty candidate path with no directory
                                                // separator is rejected and both fields are reset,
                                                // so the next two strings are tried as a new name
                                                // and path pair. For example "a", "b", "part.x",
                                                // "C:\d\part.x" ends with name "part.x" and path
                                                // "C:\d\part.x". An empty path is kept, and it stops
                                                // the search.
                                                if (LastSavePath.Length != 0
                                                    && LastSavePath.LastIndexOf(Path.DirectorySeparatorChar) < 0
                                                    && LastSavePath.LastIndexOf(Path.AltDirectorySeparatorChar) < 0)
                                                {
                                                    LastSaveName = null;
                                                    LastSavePath = null;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Returning here keeps the SummaryInfo stream from also going through
                            // the standard summary branch below.
                            return;
                        }

                        // For SolidWorks only the summary set is read; document summary sets are
                        // ignored, so company, counts and similar fields stay null.
                        if (propertySet.IsSummaryInformation)
                        {
                            ReadSummaryInformation(propertySet);
                            CodePage = propertySet.GetProperty(PropertyIDMap.PID_CODEPAGE) as int?;
                        }
                    });
        }

        public void ReadFromOpenXmlDocument(Stream docStream)
        {
            // Both the app and core entries go through ReadEntry with the same element handler;
            // the elements of interest are read at depth 1, the direct children of each part's
            // root element.
            ReadFromZipDocument(docStream, new[] { AppFilename, CoreFilename }, (stream, name) => ReadXmlElements(stream, 1, ReadEntry));
        }

        public void ReadFromOpenDocument(Stream docStream)
        {
            // OpenDocument metadata sits one level deeper, inside the meta element under the root,
            // so elements are read at depth 2.
            ReadFromZipDocument(docStream, new[] { OpenDocumentMetaFilename }, (stream, name) => ReadXmlElements(stream, 2, ReadOpenDocumentEntry));
        }

        public void ReadFromPdfDocument(Stream docStream)
        {
            PdfReader reader = null;
            if (docStream == null) throw new ArgumentNullException();
            // Clear runs before parsing so a reused instance does not mix values from an earlier
            // document with this one.
            Clear();
            try
            {
                reader = new PdfReader(docStream);
                // Keys are written with a leading slash; ReadString strips it before the lookup
                // and returns null when the key is missing.
                Author = ReadString(reader, @"/Author");
                Title = ReadString(reader, @"/Title");
                Subject = ReadString(reader, @"/Subject");
                Keywords = ReadString(reader, @"/Keywords");
                ApplicationName = ReadString(reader, @"/Creator");
                ProducerApplication = ReadString(reader, @"/Producer");
                // PDF dates in "D:" form go through the shared parser, which moves the time to UTC
                // using the stored zone offset; unreadable dates become null.
                Modified = ParseIsoDateTimeString(ReadString(reader, @"/ModDate")).ToFormattedDateTime();
                Created = ParseIsoDateTimeString(ReadString(reader, @"/CreationDate")).ToFormattedDateTime();
                PageCount = reader.NumberOfPages;
            }
            catch
            {
                // Partly filled values are wiped before rethrowing, so a failed read never leaves
                // a half-populated object.
                Clear();
                throw;
            }
            finally
            {
                // The reader is closed on success and on failure alike; the stream itself belongs
                // to the caller.
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Handles one element of the OpenXml core or app part by its local name, so namespace
        /// prefixes are ignored. The match is case-sensitive: the lower-case names come from the
        /// core part and the capitalised ones from the app part.
        /// </summary>
        private bool ReadEntry(XmlReader reader)
        {
            int num;

            switch (reader.LocalName)
            {
                case @"lastModifiedBy":
                    // ReadString consumes the element's text and leaves the reader on its end tag,
                    // so the loop's following Read moves on to the next sibling.
                    LastModifiedBy = reader.ReadString();
                    break;
                case @"revision":
                    Revision = reader.ReadString();
                    break;
                case @"title":
                    Title = reader.ReadString();
                    break;
                case @"subject":
                    Subject = reader.ReadString();
                    break;
                case @"creator":
                    Author = reader.ReadString();
                    break;
                case @"keywords":
                    Keywords = reader.ReadString();
                    break;
                case @"description":
                    Comments = reader.ReadString();
                    break;
                case @"created":
                    Created = ParseIsoDateTimeString(reader.ReadString()).ToFormattedDateTime();
                    break;
                case @"modified":
                    Modified = ParseIsoDateTimeString(reader.ReadString()).ToFormattedDateTime();
                    break;
                case @"category":
                    Category = reader.ReadString();
                    break;
                case @"contentStatus":
                    Status = reader.ReadString();
                    break;
                case @"Template":
                    Template = reader.ReadString();
                    break;
                case @"Manager":
                    Manager = reader.ReadString();
                    break;
                case @"Company":
                    Company = reader.ReadString();
                    break;
                case @"Pages":
                    // Numeric fields are only set when the text parses as an int; otherwise they
                    // keep their earlier value, which is null after Clear.
                    if (int.TryParse(reader.ReadString(), out num))
                        PageCount = num;
                    break;
                case @"Words":
                    if (int.TryParse(reader.ReadString(), out num))
                        WordCount = num;
                    break;
                case @"Characters":
                    if (int.TryParse(reader.ReadString(), out num))
                        CharCount = num;
                    break;
                case @"CharactersWithSpaces":
                    if (int.TryParse(reader.ReadString(), out num))
                        CharWithSpacesCount = num;
                    break;
                case @"Lines":

                    if (int.TryParse(reader.ReadString(), out num))
                        LineCount = num;
                    break;
                case @"Paragraphs":
                    if (int.TryParse(reader.ReadString(), out num))
                        ParagraphCount = num;
                    break;
                case @"TotalTime":
                    // The value is read as a whole number of minutes, so "125" gives an EditTime
                    // of 2 hours 5 minutes.
                    if (int.TryParse(reader.ReadString(), out num))
                        EditTime = TimeSpan.FromMinutes(num);
                    break;
                case @"Application":
                    ApplicationName = reader.ReadString();
                    break;
                case @"DocSecurity":
                    if (int.TryParse(reader.ReadString(), out num))
                        Security = num;
                    break;
                case @"ScaleCrop":
                    // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws on
                    // anything else; ReadXmlElements swallows that exception, so this property
                    // then stays unset.
                    Scale = XmlConvert.ToBoolean(reader.ReadString());
                    break;
                case @"SharedDoc":
                    SharedDoc = XmlConvert.ToBoolean(reader.ReadString());
                    break;
                case @"LinksUpToDate":
                    LinksUpToDate = XmlConvert.ToBoolean(reader.ReadString());
                    break;
                case @"HyperlinksChanged":
                    HyperlinksChanged = XmlConvert.ToBoolean(reader.ReadString());
                    break;
                case @"AppVersion":
                    ApplicationVersion = reader.ReadString();
                    break;
                case @"PresentationFormat":
                    PresentationFormat = reader.ReadString();
                    break;
                case @"Slides":
                    if (int.TryParse(reader.ReadString(), out num))
                        SlideCount = num;
                    break;
                case @"Notes":
                    if (int.TryParse(reader.ReadString(), out num))
                        NoteCount = num;
                    break;
                case @"HiddenSlides":
                    if (int.TryParse(reader.ReadString(), out num))
                        HiddenSlideCount = num;
                    break;
                case @"MMClips":
                    if (int.TryParse(reader.ReadString(), out num))
                        MmClipCount = num;
                    break;
            }
            // Returning false tells ReadXmlElements that the reader was not moved past the
            // element, so the loop calls Read itself.
            return false;
        }

        /// <summary>
        /// Handles one OpenDocument meta element by local name. Like ReadEntry it always returns
        /// false so that the caller advances the reader.
        /// </summary>
        private bool ReadOpenDocumentEntry(XmlReader reader)
        {
            int num;

            switch (reader.LocalName)
            {
                case @"title":
                    Title = reader.ReadString();
                    break;
                case @"subject":
                    Subject = reader.ReadString();
                    break;
                case @"initial-creator":
                    // In this format the initial creator is the author, while creator is the last
                    // person who modified the document.
                    Author = reader.ReadString();
                    break;
                case @"creator":
                    LastModifiedBy = reader.ReadString();
                    break;
                case @"keyword":
                    // Each keyword element overwrites the property, so a later keyword replaces an
                    // earlier one.
                    Keywords = reader.ReadString();
                    break;
                case @"description":
                    Comments = reader.ReadString();
                    break;
                case @"editing-cycles":
                    // The editing-cycles count is stored as the revision text.
                    Revision = reader.ReadString();
                    break;
                case @"creation-date":
                    Created = ParseIsoDateTimeString(reader.ReadString()).ToFormattedDateTime();
                    break;
                case @"date":
                    Modified = ParseIsoDateTimeString(reader.ReadString()).ToFormattedDateTime();
                    break;
                case @"print-date":
                    LastPrinted = ParseIsoDateTimeString(reader.ReadString()).ToFormattedDateTime();
                    break;
                case @"printed-by":
                    LastPrintedBy = reader.ReadString();
                    break;
                case @"generator":
                    ApplicationName = reader.ReadString();
                    break;
                case @"editing-duration":
                    // The value is read as an XML schema duration, so "PT1H30M" gives 1 hour 30
                    // minutes; a malformed value throws and is swallowed by ReadXmlElements.
                    EditTime = XmlConvert.ToTimeSpan(reader.ReadString());
                    break;
                case @"language":
                    Language = reader.ReadString();
                    break;
                case @"document-statistic":
                    // The statistics are attributes on one element and are looked up by their
                    // prefixed names as written in the file. A missing attribute gives null, which
                    // TryParse rejects, so that count stays null.
                    if (int.TryParse(reader.GetAttribute(@"meta:page-count"), out num))
                        PageCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:word-count"), out num))
                        WordCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:character-count"), out num))
                        CharCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:paragraph-count"), out num))
                        ParagraphCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:object-count"), out num))
                        ObjectCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:table-count"), out num))
                        TableCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:cell-count"), out num))
                        CellCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:image-count"), out num))
                        ImageCount = num;
                    // A row count is stored in LineCount, the field OpenXml fills from its lines
                    // element.
                    if (int.TryParse(reader.GetAttribute(@"meta:row-count"), out num))
                        LineCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:ole-object-count"), out num))
                        OleObjectCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:draw-count"), out num))
                        DrawCount = num;
                    if (int.TryParse(reader.GetAttribute(@"meta:frame-count"), out num))
                        FrameCount = num;
                    break;
                case @"user-defined":
                    // Both attributes must be read before ReadString, because ReadString moves the
                    // reader off the element and its attributes are no longer available.
                    string name = reader.GetAttribute(@"meta:name"), type = reader.GetAttribute(@"meta:value-type"), value = reader.ReadString();
                    if (type != null)
                    {
                        try
                        {
                            // The type is normalised so that "Date " and "date" are treated the
                            // same.
                            type = type.ToLowerInvariant().Trim();
                            if (type == @"time")
                            {
                                // A time value is rewritten from XML duration form into TimeSpan
                                // text, for example "PT2H" becomes "02:00:00".
                                value = XmlConvert.ToTimeSpan(value).ToString();
                            }
                            else if (type == @"date")
                            {
                                // A date value is re-formatted with the current culture's default
                                // DateTime format.
                                value = DateTime.Parse(value).ToString();
                            }
                        }
                        catch { }
                    }

                    // Any conversion failure above leaves the raw text in value, so the item is
                    // still recorded. With name "Client" and value "X" the item is "Client: X";
                    // with no name it is just "X".
                    AddCustomDataItem((name == null ? string.Empty : name + @": ") + value);
                    break;
                case @"template":
                    // The template's name and file location come from link attributes on an empty
                    // element, not from element text.
                    Template = reader.GetAttribute(@"xlink:title");
                    TemplateFilename = reader.GetAttribute(@"xlink:href");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reads the fields common to the standard summary set; both the Office and the SolidWorks
        /// paths use it. Each cast yields null when the property is missing or has another type.
        /// </summary>
        private void ReadSummaryInformation(PropertySet ps)
        {
            Author = ps.GetProperty(PropertyIDMap.PID_AUTHOR) as string;
            Title = ps.GetProperty(PropertyIDMap.PID_TITLE) as string;
            Subject = ps.GetProperty(PropertyIDMap.PID_SUBJECT) as string;
            Keywords = ps.GetProperty(PropertyIDMap.PID_KEYWORDS) as string;
            Comments = ps.GetProperty(PropertyIDMap.PID_COMMENTS) as string;
            // The date is cast to a nullable DateTime first, so a missing property becomes null
            // before conversion.
            Created = (ps.GetProperty(PropertyIDMap.PID_Create_DTM) as DateTime?).ToFormattedDateTime();
            Modified = (ps.GetProperty(PropertyIDMap.PID_LASTSAVE_DTM) as DateTime?).ToFormattedDateTime();
            LastModifiedBy = ps.GetProperty(PropertyIDMap.PID_LASTAUTHOR) as string;
        }

        /// <summary>
        /// Handles one Office property set: a document summary set fills the company, count and
        /// category fields and returns, and a summary set fills the shared fields plus the
        /// Office-only ones; any other set is ignored.
        /// </summary>
        private void ReadSummary(PropertySet ps)
        {
            if (ps.IsDocumentSummaryInformation)
            {
                LinksDirty = ps.GetProperty(PropertyIDMap.PID_LINKSDIRTY) as bool?;
                Company = ps.GetProperty(PropertyIDMap.PID_COMPANY) as string;
                Manager = ps.GetProperty(PropertyIDMap.PID_MANAGER) as string;
                Scale = ps.GetProperty(PropertyIDMap.PID_SCALE) as bool?;
                MmClipCount = ps.GetProperty(PropertyIDMap.PID_MMCLIPCOUNT) as int?;
                HiddenSlideCount = ps.GetProperty(PropertyIDMap.PID_HIDDENCOUNT) as int?;
                NoteCount = ps.GetProperty(PropertyIDMap.PID_NOTECOUNT) as int?;
                SlideCount = ps.GetProperty(PropertyIDMap.PID_SLIDECOUNT) as int?;
                ParagraphCount = ps.GetProperty(PropertyIDMap.PID_PARCOUNT) as int?;
                LineCount = ps.GetProperty(PropertyIDMap.PID_LINECOUNT) as int?;
                ByteCount = ps.GetProperty(PropertyIDMap.PID_BYTECOUNT) as int?;
                PresentationFormat = ps.GetProperty(PropertyIDMap.PID_PRESFORMAT) as string;
                Category = ps.GetProperty(PropertyIDMap.PID_CATEGORY) as string;
                CodePage = ps.GetProperty(PropertyIDMap.PID_CODEPAGE) as int?;
                // Status is read by the raw id held in ContentStatusPropertyId, since it is not
                // taken from PropertyIDMap.
                Status = ps.GetProperty(ContentStatusPropertyId) as string;
                return;
            }

            if (!ps.IsSummaryInformation) return;
            ReadSummaryInformation(ps);
            Revision = ps.GetProperty(PropertyIDMap.PID_REVNUMBER) as string;
            Security = ps.GetProperty(PropertyIDMap.PID_SECURITY) as int?;
            ApplicationName = ps.GetProperty(PropertyIDMap.PID_APPNAME) as string;
            CharCount = ps.GetProperty(PropertyIDMap.PID_CHARCOUNT) as int?;
            WordCount = ps.GetProperty(PropertyIDMap.PID_WORDCOUNT) as int?;
            PageCount = ps.GetProperty(PropertyIDMap.PID_PAGECOUNT) as int?;
            LastPrinted = (ps.GetProperty(PropertyIDMap.PID_LASTPRINTED) as DateTime?).ToFormattedDateTime();
            Template = ps.GetProperty(PropertyIDMap.PID_TEMPLATE) as string;

            DateTime? editTime = ps.GetProperty(PropertyIDMap.PID_EDITTIME) as DateTime?;
            // The edit time is delivered as a DateTime; subtracting 1601-01-01 after the
            // conversion to UTC turns it into the elapsed span. A value of 1601-01-01 02:30 UTC
            // gives 2 hours 30 minutes.
            EditTime = editTime.HasValue
                           ? editTime.Value.ToUniversalTime() - new DateTime(1601, 1, 1)
                           : null;
        }

        /// <summary>
        /// Looks up a PDF info key without its leading slash, so "/Author" is looked up as
        /// "Author"; it returns null instead of throwing when the key is absent.
        /// </summary>
        private static string ReadString(PdfReader reader, string key)
        {
            key = key.TrimStart('/');
            if (!reader.Info.ContainsKey(key)) return null;
            return reader.Info[key];
        }

        // Parse strings like "D:20150619173443-04'00'"
        private static DateTime? ParseIsoDateTimeString(string value)
        {
            // Any failure, whether a bad digit, a too-short zone or an out-of-range date, is
            // caught below and gives null.
            DateTime result;
            int length, year, month, day, hour, minute, second, zoneHours, zoneMinutes;
            char zoneIndicator;
            TimeSpan zone;
            if (value == null) return null;
            value = value.Trim();
            try
            {
                // Format: D:20150619173443-04'00'
                if (value.StartsWith(@"D:"))
                {
                    // Missing parts keep these defaults: a value shorter than 10 characters gives
                    // 0001-01-01 00:00:00, and one of 10 to 15 characters gives midnight of the
                    // date.
                    length = value.Length;
                    year = 1;
                    month = 1;
                    day = 1;
                    hour = 0;
                    minute = 0;
                    second = 0;
                    zoneHours = 0;
                    zoneMinutes = 0;
                    zoneIndicator = 'Z';
                    if (length >= 10)
                    {
                        year = int.Parse(value.Substring(2, 4));
                        month = int.Parse(value.Substring(6, 2));
                        day = int.Parse(value.Substring(8, 2));
                        if (length >= 16)
                        {
                            hour = int.Parse(value.Substring(10, 2));
                            minute = int.Parse(value.Substring(12, 2));
                            second = int.Parse(value.Substring(14, 2));
                            if (length >= 17)
                            {
                                // Only the text 'Z' means UTC. The zone hours start at index 17
                                // and the minutes at index 20, skipping the apostrophe at index
                                // 19, so a zone shorter than the hh'mm form makes Substring throw
                                // and the result is null.
                                if ((zoneIndicator = value[16]) != 'Z')
                                {
                                    zoneHours = int.Parse(value.Substring(17, 2));
                                    zoneMinutes = int.Parse(value.Substring(20, 2));
                                }
                            }
                        }
                    }

                    // Actual datetime
                    result = new DateTime(year, month, day, hour, minute, second);

                    // Remove zone
                    if (zoneIndicator != 'Z')
                    {
                        // The stored offset is undone to reach UTC: '+' subtracts it and any other
                        // indicator adds it. With "D:20150619173443-04'00'" the result is 17:34:43
                        // plus 4 hours, which is 2015-06-19 21:34:43.
                        zone = new TimeSpan(zoneHours, zoneMinutes, 0);
                        result = zoneIndicator == '+' ? result.Subtract(zone) : result.Add(zone);
                    }
                }
                else 
                {
                    // Values without the "D:" prefix, such as the ISO 8601 dates in OpenXml and
                    // OpenDocument metadata, are parsed with the current culture.
                    result = DateTime.Parse(value);
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Walks every node of the XML stream and passes each element at the given depth to the
        /// handler. A handler returns true only if it has already moved the reader itself;
        /// otherwise the loop reads the next node.
        /// </summary>
        private void ReadXmlElements(Stream stream, int depth, XmlElementReader handler)
        {
            if (handler == null) throw new ArgumentNullException();
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // MoveToContent skips the declaration and lands on the root element, and Read then
                // steps inside it so the walk starts with the root's content.
                reader.MoveToContent();
                reader.Read();
                while (!reader.EOF)
                {
                    // Anything that is not an element, or that sits at another depth, is simply
                    // skipped.
                    bool advance = reader.NodeType != XmlNodeType.Element || reader.Depth != depth;
                    if (!advance)
                    {
                        try
                        {
                            // An exception from a handler is swallowed while the reader is still
                            // usable, so one unreadable value does not stop the rest of the entry.
                            // An exception raised after the reader has entered its error state
                            // propagates to the caller.
                            advance = !handler(reader);
                        }
                        catch when (reader.ReadState != ReadState.Error)
                        {
                        }
                    }
                    if (advance) reader.Read();
                }
            }
        }

        /// <summary>
        /// Opens a compound (structured storage) file and passes each non-empty top-level stream
        /// that holds a property set to the callback, together with the stream's name. Nested
        /// storages are not entered.
        /// </summary>
        private void ReadFromStructuredDocument(Stream docStream, PropertySetReader propertySetHandler)
        {
            if ((docStream == null) || (propertySetHandler == null)) throw new ArgumentNullException();
            Clear();
            try
            {
                POIFSFileSystem fileSystem = new POIFSFileSystem(docStream);
                IEnumerator enumerator = fileSystem.Root.GetEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    EntryNode entryNode = enumerator.Current as EntryNode;
                    if ((entryNode != null) && entryNode.IsDocumentEntry)
                    {
                        DocumentNode node = entryNode as DocumentNode;
                        if (node != null)
                        {
                            // An empty stream has no property set, and skipping it also avoids a
                            // zero-length buffer.
                            if (node.Document.Size == 0) continue;
                            byte[] buffer = new byte[node.Document.Size];
                            node.Document.Read(buffer, 0);
                            // The whole stream is read into memory first so that its header can be
                            // checked before parsing; streams that are not property sets are
                            // skipped.
                            if (!PropertySet.IsPropertySetStream(buffer, 0, buffer.Length)) continue;
                            var memoryStream = new NPOI.Util.ByteArrayInputStream(buffer);
                            try
                            {
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                propertySetHandler(PropertySetFactory.Create(memoryStream), node.Name);
                            }
                            finally
                            {
                                if (memoryStream != null)
                                    memoryStream.Dispose();
                            }
                        }
                    }
                }
            }
            catch
            {
                // The state is cleared so that a failed read leaves no partial values, and the
                // original exception is rethrown.
                Clear();
                throw;
            }
        }

        /// <summary>
        /// Scans the zip package in order and copies each entry whose trimmed, lower-cased name is
        /// in entriesToRead into memory. The handler gets that copy positioned at the start, plus
        /// the normalised name.
        /// </summary>
        private void ReadFromZipDocument(
            Stream docStream,
            string[] entriesToRead,
            ZipEntryReader handler)
        {
            if ((docStream == null) || (entriesToRead == null)
                || (handler == null))
                throw new ArgumentNullException();
            Clear();
            try
            {
                ZipInputStream src = CommonVars.OpenZip(docStream);

                try
                {
                    ZipEntry entry;
                    while ((entry = src.GetNextEntry()) != null)
                    {
                        string lowerInvariantName = entry.Name.Trim().ToLowerInvariant();
                        // The names in entriesToRead must already be lower case, because the
                        // comparison is exact after normalising only the entry name.
                        if (Array.IndexOf(entriesToRead, lowerInvariantName) >= 0)
                        {
                            byte[] buffer = new byte[4096];
                            var entryStream = new MemoryStream();
                            try
                            {
                                // Copying to a MemoryStream gives the handler its own seekable
                                // stream; disposing it afterwards does not affect the zip stream,
                                // which moves on to the next entry.
                                StreamUtils.Copy(src, entryStream, buffer);

                                entryStream.Seek(0, SeekOrigin.Begin);

                                handler(entryStream, lowerInvariantName);
                            }
                            finally
                            {
                                if (entryStream != null)
                                    entryStream.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    if (src != null) src.Dispose();
                }
            }
            catch
            {
                // A failure in any entry, or in the zip itself, clears all properties before
                // rethrowing.
                Clear();
                throw;
            }
        }

        /// <summary>
        /// Appends one item to CustomData, putting the delimiter only between items: null plus "a"
        /// gives "a", then adding "b" gives "a|b".
        /// </summary>
        private void AddCustomDataItem(string v)
        {
            CustomData = (CustomData != null ? CustomData + CustomDataItemsDelimiter : string.Empty) + v;
        }

        /// <summary>
        /// Lists each non-null property as "Name: value", joined by ", ", for example "Author: Ann,
        /// PageCount: 3". It uses the property names, not their DisplayName attributes, and gives
        /// an empty string when nothing is set.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Print(property =>
            {
                object value = property.GetValue(this, null);
                // The separator is added only when the builder already holds text, so the result
                // has no leading comma.
                if (value != null) sb.AppendFormat(@"{0}{1}: {2}", sb.Length == 0 ? "" : @", ", property.Name, value);
            });
            return sb.ToString();
        }

        /// <summary>
        /// Passes each public property of the type to the visitor; ToString uses it to reach all
        /// properties without naming them.
        /// </summary>
        private static void Print(PropertyVisitor output)
        {
            PropertyInfo[] properties = typeof(DocumentProperties).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                output(property);
            }
        }

        /// <summary>
        /// Callback for ReadFromZipDocument, given an entry's in-memory copy and its trimmed,
        /// lower-cased name.
        /// </summary>
        private delegate void ZipEntryReader(Stream stream, string filenameLower);

        /// <summary>
        /// Callback for ReadXmlElements; returns true only if it has already moved the reader past
        /// the current element.
        /// </summary>
        private delegate bool XmlElementReader(XmlReader reader);

        /// <summary>
        /// Callback for ReadFromStructuredDocument, given a parsed property set and the name of the
        /// stream it came from.
        /// </summary>
        private delegate void PropertySetReader(PropertySet propertySet, string name);

        /// <summary>
        /// Callback used by Print, called once for each public property.
        /// </summary>
        private delegate void PropertyVisitor(PropertyInfo property);
    }
}
