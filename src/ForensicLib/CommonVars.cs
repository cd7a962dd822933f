/*
 * Shared helpers that open a file read-only while other readers may still open it, wrap a stream
 * as a zip reader, and turn a nullable date into a formatted wrapper.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ForensicLib
{
    internal static class CommonVars
    {
        internal static FileStream OpenFile(string filename)
        {
            return File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        internal static ZipInputStream OpenZip(Stream stream)
        {
            return new ZipInputStream(stream);
        }

        /// <summary>
        /// An absent date gives null rather than a wrapper, so callers can still tell that the date
        /// was missing.
        /// </summary>
        internal static FormattedDateTime ToFormattedDateTime(this DateTime? value)
        {
            return value.HasValue ? new FormattedDateTime(value.Value) : null;
        }
    }
}
