/*
 * Extension methods that read a stream from its current position to the end, as text in a given
 * encoding or as raw bytes.
 */
using System.IO;
using System.Text;

namespace PELLERIX.Common;

public static class StreamExtension
{
    public static string ReadToEndAsString(this Stream stream, Encoding encoding)
    {
        using (var sr = new StreamReader(stream, encoding))
        {
            return sr.ReadToEnd();
        }
    }

    public static byte[] ReadToEndAsBytes(this Stream stream)
    {
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
