/*
 * Checks that Checksum gives the known MD5 of "abc" both from a file and from bytes, and checks
 * its result for a path with no file behind it.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    public class ChecksumTests
    {
        [Fact]
        public void FileAndBytesGiveTheSameMd5()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "abc");

            // The expected hash is uppercase hex with no separators. The file holds the same three
            // bytes as the array, because File.WriteAllText writes UTF-8 without a byte order
            // mark.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Checksum.GetChecksum(file));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Checksum.GetChecksum(Encoding.ASCII.GetBytes("abc")));
        }

        [Fact]
        public void AMissingFileGivesAnEmptyChecksum()
        {
            // The B-form GUID puts braces into the name. The file never exists, so the expected
            // result is an empty string, not an exception.
            Assert.Equal(string.Empty, Checksum.GetChecksum(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("B") + ".jpg")));
        }
    }
}
