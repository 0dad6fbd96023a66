using System.IO;
using System.IO.Compression;

namespace f
{
    /// <summary>Byte transforms of downloaded files.</summary>
    public static class fN
    {
        /// <summary>The unlock list is sent gzip-compressed; this gives its plain bytes.</summary>
        public static byte[] A(byte[] data)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream plain = new MemoryStream())
            {
                zip.CopyTo(plain);
                return plain.ToArray();
            }
        }
    }
}
