/*
 * Tests DocumentProperties by building a small document of each format in code with NPOI,
 * SharpZipLib or iTextSharp, writing it to a temporary file and reading it back through the
 * path-and-format constructor. Each test then checks the extracted fields. Because a writer
 * callback builds each document, the tests need no fixture files. Further tests cover the text
 * from ToString, the exception for an undefined format, and the clearing of values after a failed
 * read.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using Processing;
using Xunit;

namespace MetaExtractor.Tests
{
    public class DocumentPropertiesTests
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits) gives each test its own file name, so parallel tests
        /// never collide. The stream is closed before the path is returned, so the reader can open
        /// the file.
        /// </summary>
        private static string Write(string extension, Action<Stream> write)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            using (FileStream stream = File.Create(path))
                write(stream);
            return path;
        }

        /// <summary>
        /// The finally block deletes the temporary file even when the constructor throws. The
        /// result has already been read in full by then, so deleting the file does not affect it.
        /// </summary>
        private static DocumentProperties Read(string extension, DocumentFormat format, Action<Stream> write)
        {
            string path = Write(extension, write);
            try
            {
                return new DocumentProperties(path, format);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Fills both property streams of a one-sheet workbook. Edit time is stored as ticks, so 42
        /// minutes is 42 × 60 × 10,000,000 = 25,200,000,000 ticks, and the reader must turn that
        /// back into 42 minutes.
        /// </summary>
        private static void WriteXls(Stream stream)
        {
            var workbook = new HSSFWorkbook();
            workbook.CreateSheet("Sheet1");
            SummaryInformation summary = PropertySetFactory.CreateSummaryInformation();
            summary.Author = "Ann Author";
            summary.Title = "Budget";
            summary.CreateDateTime = new DateTime(2020, 5, 6, 7, 8, 9);
            summary.EditTime = TimeSpan.FromMinutes(42).Ticks;
            workbook.SummaryInformation = summary;
            DocumentSummaryInformation documentSummary = PropertySetFactory.CreateDocumentSummaryInformation();
            documentSummary.Company = "Acme";
            documentSummary.Manager = "Bob Boss";
            workbook.DocumentSummaryInformation = documentSummary;
            workbook.Write(stream);
        }

        /// <summary>
        /// The arguments are read in pairs of entry name and UTF-8 text, so an odd count fails on i
        /// + 1. Disposing the zip stream writes the archive's closing directory, and the archive
        /// cannot be read without it.
        /// </summary>
        private static void WriteZip(Stream stream, params string[] namesAndTexts)
        {
            using (var zip = new ZipOutputStream(stream))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
                    byte[] bytes = Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
                    zip.Write(bytes, 0, bytes.Length);
                }
        }

        [Fact]
        public void ReadsOffice2003Document()
        {
            // The expected Created string is the FormattedDateTime form of the date set in
            // WriteXls.
            DocumentProperties properties = Read(".xls", DocumentFormat.Office2003, WriteXls);
            Assert.Equal("Ann Author", properties.Author);
            Assert.Equal("Budget", properties.Title);
            Assert.Equal("2020-05-06 07:08:09", properties.Created.ToString());
            Assert.Equal("Acme", properties.Company);
            Assert.Equal("Bob Boss", properties.Manager);
            Assert.Equal(TimeSpan.FromMinutes(42), properties.EditTime);
        }

        [Fact]
        public void ReadsSolidWorksDocument()
        {
            // Writes a custom "SummaryInfo" stream next to the standard summary stream. The
            // assertions show that property 2 becomes LastSaveName, property 4 becomes
            // LastSavePath, CustomData joins them with '|', and property 3 appears in no field.
            DocumentProperties properties = Read(".sldprt", DocumentFormat.SolidWorks, stream =>
            {
                var fileSystem = new POIFSFileSystem();
                var propertySet = new MutablePropertySet();
                var section = (MutableSection)propertySet.Sections[0];
                section.SetFormatID(new byte[16]);
                section.SetProperty(2, "part.sldprt");
                section.SetProperty(3, "ignored");
                section.SetProperty(4, "C:/parts/part.sldprt");
                // The custom stream and the standard summary stream sit side by side in one
                // compound file. The Author assertion checks that the standard stream is still
                // read.
                fileSystem.CreateDocument(propertySet.ToInputStream(), "SummaryInfo");
                SummaryInformation summary = PropertySetFactory.CreateSummaryInformation();
                summary.Author = "Carl Cad";
                fileSystem.CreateDocument(summary.ToInputStream(), SummaryInformation.DEFAULT_STREAM_NAME);
                fileSystem.WriteFileSystem(stream);
            });
            Assert.Equal("part.sldprt", properties.LastSaveName);
            Assert.Equal("C:/parts/part.sldprt", properties.LastSavePath);
            Assert.Equal("part.sldprt|C:/parts/part.sldprt", properties.CustomData);
            Assert.Equal("Carl Cad", properties.Author);
        }

        [Fact]
        public async Task ReadsOpenXmlDocument()
        {
            // Only docProps/core.xml and docProps/app.xml are written, which is the least the Open
            // XML reader needs here. TotalTime 90 is expected back as an edit time of 90 minutes.
            DocumentProperties properties = Read(".docx", DocumentFormat.OpenXml, stream => WriteZip(stream,
                "docProps/core.xml",
                "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:dcterms=\"http://purl.org/dc/terms/\">"
                + "<dc:title>Report</dc:title><dc:creator>Dana Doc</dc:creator><dcterms:created>2021-02-03T04:05:06Z</dcterms:created></cp:coreProperties>",
                "docProps/app.xml",
                "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\">"
                + "<Application>Microsoft Office Word</Application><Pages>4</Pages><TotalTime>90</TotalTime></Properties>"));
            Assert.Equal("Report", properties.Title);
            Assert.Equal("Dana Doc", properties.Author);
            Assert.NotNull(properties.Created);
            Assert.Equal("Microsoft Office Word", properties.ApplicationName);
            Assert.Equal(4, properties.PageCount);
            Assert.Equal(TimeSpan.FromMinutes(90), properties.EditTime);
            // The unescaped '<' inside the title makes the XML malformed. The read runs on a
            // worker task and races a 30-second delay, so a parser that hangs fails the test
            // instead of blocking it. Record.Exception returns null when nothing is thrown, and
            // IsType then fails too.
            Task<Exception> malformed = Task.Run(() => Record.Exception(() => Read(".docx", DocumentFormat.OpenXml, stream => WriteZip(stream,
                "docProps/core.xml",
                "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">"
                + "<dc:title>Re<port</dc:title></cp:coreProperties>"))));
            Assert.Same(malformed, await Task.WhenAny(malformed, Task.Delay(TimeSpan.FromSeconds(30))));
            // The XmlException must reach the caller instead of being caught and turned into empty
            // values.
            Assert.IsType<XmlException>(await malformed);
        }

        [Fact]
        public void ReadsOpenDocument()
        {
            // Page and word counts come from attributes of document-statistic. A user-defined
            // entry is expected as its name, a colon and a space, then its value.
            DocumentProperties properties = Read(".odt", DocumentFormat.OpenDocument, stream => WriteZip(stream,
                "meta.xml",
                "<office:document-meta xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:meta=\"urn:oasis:names:tc:opendocument:xmlns:meta:1.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">"
                + "<office:meta><dc:title>Minutes</dc:title><meta:initial-creator>Eve Editor</meta:initial-creator>"
                + "<meta:document-statistic meta:page-count=\"2\" meta:word-count=\"350\"/>"
                + "<meta:user-defined meta:name=\"Project\">Apollo</meta:user-defined></office:meta></office:document-meta>"));
            Assert.Equal("Minutes", properties.Title);
            Assert.Equal("Eve Editor", properties.Author);
            Assert.Equal(2, properties.PageCount);
            Assert.Equal(350, properties.WordCount);
            Assert.Equal("Project: Apollo", properties.CustomData);
        }

        [Fact]
        public void ReadsPdfDocument()
        {
            DocumentProperties properties = Read(".pdf", DocumentFormat.Pdf, stream =>
            {
                var document = new Document();
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.AddAuthor("Fay Pdf");
                document.AddTitle("Invoice");
                document.Open();
                // The creation date carries a -04'00' offset. The expected 21:34:43 is 17:34:43
                // plus four hours, so the reader converts the date to UTC before formatting it.
                writer.Info.Put(PdfName.Creationdate, new PdfString("D:20150619173443-04'00'"));
                document.Add(new Paragraph("one"));
                // The forced page break gives a two-page document, which the PageCount assertion
                // relies on.
                document.NewPage();
                document.Add(new Paragraph("two"));
                document.Close();
            });
            Assert.Equal("Fay Pdf", properties.Author);
            Assert.Equal("Invoice", properties.Title);
            Assert.Equal(2, properties.PageCount);
            Assert.Equal("2015-06-19 21:34:43", properties.Created.ToString());
        }

        [Fact]
        public void ToStringListsWhatWasRead()
        {
            // ToString lists a "Name: value" line for each field that was read. Subject is never
            // set in WriteXls, so it must not appear at all.
            string text = Read(".xls", DocumentFormat.Office2003, WriteXls).ToString();
            Assert.Contains("Author: Ann Author", text);
            Assert.Contains("Created: 2020-05-06 07:08:09", text);
            Assert.Contains("Company: Acme", text);
            Assert.DoesNotContain("Subject", text);
        }

        [Fact]
        public void UnknownFormatAndUnreadableFileThrow()
        {
            // Writes ten bytes, the length of "plain text", which no format reader can parse.
            string path = Write(".txt", stream => stream.Write(Encoding.ASCII.GetBytes("plain text"), 0, 10));
            try
            {
                // 99 is not a defined DocumentFormat member, so the constructor must reject it
                // with ArgumentException.
                Assert.Throws<ArgumentException>(() => new DocumentProperties(path, (DocumentFormat)99));
                var properties = new DocumentProperties();
                using (var xls = new MemoryStream())
                {
                    WriteXls(xls);
                    // ToArray still works if the workbook writer closed the stream, and the new
                    // stream starts at position 0, where the reader expects the workbook to begin.
                    properties.ReadFromOffice2003Document(new MemoryStream(xls.ToArray()));
                }
                Assert.NotEqual(string.Empty, properties.ToString());
                using (FileStream text = File.OpenRead(path))
                    Assert.ThrowsAny<Exception>(() => properties.ReadFromOffice2003Document(text));
                // After the failed read, ToString is empty, which shows that a failure clears the
                // values from the earlier successful read instead of leaving them mixed in.
                Assert.Equal(string.Empty, properties.ToString());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
