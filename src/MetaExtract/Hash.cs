/*
 * Computes MD5 digests of a stream or of a file opened for shared reading, and turns the digest
 * bytes into text through ToHexString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Singletons;

namespace MetaExtract
{
	public abstract class Hash
	{
		protected Hash()
		{
		}

		public static string GetMD5HashFromStream(Stream file)
		{
			MD5 md5 = MD5.Create();
			// ComputeHash reads from the stream's current position to its end and leaves the
			// stream open for the caller.
			return ToHexString(md5.ComputeHash(file), null);
		}

		public static string GetMD5HashFromFile(string path)
		{
			MD5 md5 = MD5.Create();
			using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return ToHexString(md5.ComputeHash(fileStream), null);
			}
		}

		/// <summary>
		/// Formats each byte with a format string from StringHeap; when option matches another heap
		/// string, a separator goes between bytes but not after the last. Both callers pass null
		/// for option.
		/// </summary>
		private static string ToHexString(byte[] bytes, string option)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				stringBuilder.Append(bytes[i].ToString(StringHeap.ReadStringAt(2617)));
				if (string.Equals(option, StringHeap.ReadStringAt(2622)))
				{
					if (i != bytes.Length - 1)
					{
						stringBuilder.Append(StringHeap.ReadStringAt(2629));
					}
				}
			}
			return stringBuilder.ToString();
		}
	}
}
