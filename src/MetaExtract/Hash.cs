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
			MD5 mD = MD5.Create();
			byte[] ar = mD.ComputeHash(file);
			return Hash.ToHexString(ar, null);
		}

		public static string GetMD5HashFromFile(string path)
		{
			MD5 mD = MD5.Create();
			using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] array = mD.ComputeHash(fileStream);
				return Hash.ToHexString(array, null);
			}
		}

		private static string ToHexString(byte[] bytes, string option)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int num = 0; num < bytes.Length; num++)
			{
				stringBuilder.Append(bytes[num].ToString(StringHeap.ReadStringAt(2617)));
				if (string.Equals(option, StringHeap.ReadStringAt(2622)))
				{
					if (num != bytes.Length - 1)
					{
						stringBuilder.Append(StringHeap.ReadStringAt(2629));
					}
				}
			}
			return stringBuilder.ToString();
		}
	}
}
