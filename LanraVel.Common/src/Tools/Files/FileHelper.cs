/*
 * Splits a byte array or a stream into chunks, joins chunks back into one array, makes a file name
 * fit for storage, and adds up file sizes under a directory. Both CutFile overloads return chunks
 * in file order, so AssembleFile rebuilds the content by plain concatenation as long as that order
 * is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanraVel.Common.Tools.Files
{
    public static class FileHelper
    {
        public static byte[][] CutFile(byte[] file, int chunkSize)
        {
            IList<byte[]> list = new List<byte[]>();
            var offset = 0;
            while (offset < file.Length)
            {
                // chunkSize must be positive, or offset never grows; 10 bytes with chunkSize 4
                // give chunks of 4, 4 and 2 bytes.
                var chunk = file.Skip(offset).Take(chunkSize).ToArray();
                offset += chunk.Length;
                list.Add(chunk);
            }

            return list.ToArray();
        }
        public static byte[][] CutFile(Stream fileStream, int chunkSize)
        {
            IList<byte[]> list = new List<byte[]>();

            // Reading starts at the stream's current position and runs up to Length, so the stream
            // must report Length and should sit at its start.
            long totalLength = fileStream.Length;
            long offset = 0;
            while (offset < totalLength)
            {
                // The last chunk is sized to the bytes that remain; the cast cannot overflow
                // because the value never exceeds chunkSize.
                var currentSize = (int)Math.Min(chunkSize, totalLength - offset);
                var chunk = new byte[currentSize];
                var read = fileStream.Read(chunk, 0, currentSize);
                // Read may return fewer bytes than asked: a short read trims the chunk and the
                // loop goes on, while zero bytes means the stream ended and stops the loop.
                if (read == 0)
                    break;
                if (read < currentSize)
                    Array.Resize(ref chunk, read);
                offset += read;
                list.Add(chunk);
            }

            return list.ToArray();
        }
        public static byte[] AssembleFile(byte[][] disassembledFile, long totalLength)
        {
            List<byte> file = new List<byte>();
            // Chunks are appended in array order.
            foreach (var chunk in disassembledFile)
            {
                file.AddRange(chunk);
            }

            return file.ToArray();
        }
        public static string EnsureFileNameFormat(string fileName)
        {
            // Removes path separators and other characters not allowed in file names, turns '+'
            // into '_', then cuts the result to 128 characters.
            var result = fileName.Replace(@"/", "")
                .Replace(@"\", "")
                .Replace(@":", "")
                .Replace(@"?", "")
                .Replace(@"""", "")
                .Replace(@"<", "")
                .Replace(@">", "")
                .Replace("\n", "")
                .Replace(@"+", "_")
                .Replace(@"|", "");

            if (result.Length <= 128)
                return result;

            return result.Substring(0, 128);
        }
        /// <summary>
        /// Sums the file lengths in this directory and, when includeSubDir is set, recurses into
        /// every subdirectory with the same flag.
        /// </summary>
        public static long DirectorySize(DirectoryInfo dInfo, bool includeSubDir)
        {
            // Enumerate all the files
            long totalSize = dInfo.EnumerateFiles()
                .Sum(@file => @file.Length);

            // If Subdirectories are to be included, then iterate through them
            if (includeSubDir)
            {
                // Enumerate all sub-directories
                totalSize += dInfo.EnumerateDirectories()
                    .Sum(dir => DirectorySize(dir, true));
            }

            return totalSize;
        }
    }
}
