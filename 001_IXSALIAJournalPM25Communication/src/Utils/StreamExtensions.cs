/*
 * Byte helpers for streams: reading everything until the stream goes quiet, writing a byte
 * sequence and flushing it, and formatting bytes as hex text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXSALIA.Journal.PM25.Utils
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads until the stream's read timeout passes with nothing new and returns what came
        /// (empty when nothing did).
        /// </summary>
        public static IEnumerable<byte> ReadAllBytes(this Stream stream)
        {
            var bytes = new List<byte>();
            var buffer = new byte[4096];
            while (true)
            {
                int len;
                try
                {
                    // A read timeout is the normal way this loop ends, not an error. The stream
                    // must have a read timeout set, or Read blocks until data arrives or the
                    // stream ends.
                    len = stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    return bytes;
                }

                if (len <= 0)
                {
                    return bytes;
                }

                bytes.AddRange(buffer.Take(len));
            }
        }

        public static void WriteBytes(this Stream stream, IEnumerable<byte> bytes)
        {
            var data = bytes.ToArray();
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public static string ToHexString(this IEnumerable<byte> bytes)
        {
            // Each byte becomes two uppercase hex digits and the bytes are separated by spaces, so
            // {6, 255} gives "06 FF".
            return String.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
