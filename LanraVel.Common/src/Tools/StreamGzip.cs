/*
 * Turns an object into gzip-compressed JSON bytes with DataContractJsonSerializer and back, and
 * wraps a string as a UTF-8 stream. Compress and Decompress must use the same type T so that the
 * JSON shapes match.
 */
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LanraVel.Common.Tools
{
    public class StreamGzip
    {
        public static Stream StringToStream(string json)
        {
            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            // The stream starts at position 0, ready to read.
            Stream stream = new MemoryStream(byteArray);

            return stream;
        }
        public static byte[] Compress<T>(T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            byte[] result;
            using (var memoryStream = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so that its final compressed block
                // reaches the memory stream; reading it any earlier would give truncated data.
                using (var gZipStream = new GZipStream(memoryStream, CompressionLevel.Optimal, false))
                {
                    serializer.WriteObject(gZipStream, obj);
                }

                result = memoryStream.ToArray();
            }
            return result;
        }
        public static T Decompress<T>(Stream compressedStream)
        {
            var serializer2 = new DataContractJsonSerializer(typeof(T));
            T result;
            // leaveOpen is false, so the caller's stream is closed once decompression ends.
            using (GZipStream gZipStream = new GZipStream(compressedStream, CompressionMode.Decompress, false))
            {
                result = (T)serializer2.ReadObject(gZipStream);

            }
            return result;
        }
    }
}
