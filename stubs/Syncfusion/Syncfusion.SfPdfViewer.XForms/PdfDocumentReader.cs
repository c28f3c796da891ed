// Stands in for the document reading of Syncfusion's SfPdfViewer: counts a PDF's pages by finding
// its page objects (dictionaries of /Type /Page), both plain ones and those packed in compressed
// object streams; an object rewritten by an incremental update counts once. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.SfPdfViewer.XForms
{
    internal static class PdfDocumentReader
    {
        private static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?![A-Za-z])");
        private static readonly Regex ObjectHeader = new Regex(@"(\d+)\s+\d+\s+obj\b");

        public static int CountPages(byte[] pdf)
        {
            // Latin-1 maps each byte to one char, so string positions are byte positions.
            string text = Encoding.Latin1.GetString(pdf);
            var pageObjects = new HashSet<string>();
            int packedPages = 0;
            int start = 0;
            while (start < text.Length)
            {
                int end = text.IndexOf("endobj", start, StringComparison.Ordinal);
                if (end < 0)
                    break;
                Match header = ObjectHeader.Match(text, start, end - start);
                if (header.Success)
                {
                    int bodyStart = header.Index + header.Length;
                    int streamAt = text.IndexOf("stream", bodyStart, end - bodyStart, StringComparison.Ordinal);
                    string dictionary = text.Substring(bodyStart, (streamAt < 0 ? end : streamAt) - bodyStart);
                    if (PageObject.IsMatch(dictionary))
                        pageObjects.Add(header.Groups[1].Value);
                    else if (streamAt >= 0 && dictionary.Contains("/ObjStm") && dictionary.Contains("/FlateDecode"))
                        packedPages += PageObject.Matches(Inflate(pdf, DataStart(text, streamAt), end)).Count;
                }
                start = end + "endobj".Length;
            }
            return pageObjects.Count + packedPages;
        }

        private static int DataStart(string text, int streamAt)
        {
            int position = streamAt + "stream".Length;
            if (position < text.Length && text[position] == '\r')
                position++;
            if (position < text.Length && text[position] == '\n')
                position++;
            return position;
        }

        private static string Inflate(byte[] pdf, int start, int end)
        {
            try
            {
                using var input = new MemoryStream(pdf, start, end - start);
                using var zlib = new ZLibStream(input, CompressionMode.Decompress);
                using var reader = new StreamReader(zlib, Encoding.Latin1);
                return reader.ReadToEnd();
            }
            catch (InvalidDataException)
            {
                return "";
            }
        }
    }
}
