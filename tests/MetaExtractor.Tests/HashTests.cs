/*
 * Writes "abc" to a temporary file and checks that the file and stream helpers both return the
 * known 32-digit lowercase hex MD5 of "abc". File.WriteAllText writes UTF-8 without a byte order
 * mark, so the file holds the same three bytes as the ASCII stream.
 */
using System.IO;
using System.Text;
using MetaExtract;
using Xunit;

namespace MetaExtractor.Tests
{
    public class HashTests
    {
        [Fact]
        public void Md5OfFileAndStreamIsLowerCaseHex()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            try
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.GetMD5HashFromFile(path));
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.GetMD5HashFromStream(new MemoryStream(Encoding.ASCII.GetBytes("abc"))));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
