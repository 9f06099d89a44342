using System.IO;
using System.IO.Compression;
using System.Text;

namespace RENMETIX.Client
{
    public static class Zipper
    {
        /// <summary>
        /// A GZip stream of the input, readable from position 0.
        /// </summary>
        public static Stream Zip(Stream input)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                input.CopyTo(gzip);
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// A GZip stream of the text's UTF-8 bytes.
        /// </summary>
        public static Stream Zip(string input)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
                return Zip(stream);
        }
    }
}
