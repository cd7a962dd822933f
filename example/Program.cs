/*
 * Prints the properties read from the file named by the first argument, parsed as the format named
 * by the second (case ignored), then the file's MD5 digest.
 */
using System;
using MetaExtract;
using Processing;

namespace Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            DocumentFormat format = (DocumentFormat)Enum.Parse(typeof(DocumentFormat), args[1], true);
            Console.WriteLine(new DocumentProperties(args[0], format));
            Console.WriteLine("MD5: " + Hash.GetMD5HashFromFile(args[0]));
        }
    }
}
