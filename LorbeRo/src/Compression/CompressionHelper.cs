using System.IO;
using System.IO.Compression;

namespace LorbeRo
{
    /// <summary>
    /// Its number travels in the X-CY_COMPRESSION_METHOD header.
    /// </summary>
    public enum CompressionMethod
    {
        DeflateStream = 1,
    }
}

namespace LorbeRo.Compression
{
    public static class CompressionHelper
    {
        /// <summary>
        /// Reads the input from its current position; the result is a new stream at position 0.
        /// </summary>
        public static Stream Compress(Stream input, CompressionMethod method)
        {
            var output = new MemoryStream();
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                input.CopyTo(deflate);
            }
            output.Position = 0;
            return output;
        }

        public static Stream Decompress(Stream input, CompressionMethod method)
        {
            var output = new MemoryStream();
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress, true))
            {
                deflate.CopyTo(output);
            }
            output.Position = 0;
            return output;
        }
    }
}
