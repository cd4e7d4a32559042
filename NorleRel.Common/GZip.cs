/*
 * Compresses the whole content of a MemoryStream into a GZip byte array.
 */
using System.IO;
using System.IO.Compression;

namespace NorleRel.Common
{
    /// <summary>
    /// GZip 压缩
    /// </summary>
    public static class GZip
    {
        /// <summary>
        /// 压缩流的全部内容(与流的当前位置无关)
        /// </summary>
        public static byte[] GZipStream(MemoryStream stream)
        {
            byte[] data = stream.ToArray();
            MemoryStream result = new MemoryStream();
            // The GZip stream must be disposed before result is read, or the final block and
            // trailer would be missing. ToArray still works on the closed MemoryStream.
            using (GZipStream zip = new GZipStream(result, CompressionMode.Compress))
                zip.Write(data, 0, data.Length);
            return result.ToArray();
        }
    }
}
