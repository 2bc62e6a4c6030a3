/*
 * Expands one gzip file into another file in a single pass. File.Create overwrites any existing
 * output file, and the usings close all three streams even when CopyTo throws.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ralvario
{
    /// The old gzip objects stored in the cloud

    public class Zipfile
    {
        public static void Decompress(string gzfile, string outfile)
        {
            using (FileStream input = File.OpenRead(gzfile))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (FileStream output = File.Create(outfile))
            {
                gzip.CopyTo(output);
            }
        }
    }
}
