/*
 * Copies everything left in a stream into a new byte array, reading it in 10 KB chunks into a
 * memory stream.
 */
using System.IO;
using System.Linq;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class StreamHelper
    {
        public static byte[] ReadToEnd(this Stream stream)
        {
            byte[] buffer  = new byte[10 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // A read returning 0 marks the end; a shorter read is written only up to its
                // count.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
