/*
 * Reads and writes a whole text file under a folder, creating the folder first when it is absent;
 * reading a missing file returns an empty string instead of throwing.
 */
using System.IO;

namespace jalneLin.Filing.CommonLayer.Core.IO
{
    public class FileManager
    {
        public void SetContent(string folder, string fileName, string content)
        {
            FileInfo file = new FileInfo(Path.Combine(folder, fileName));
            if (!file.Directory.Exists)
                file.Directory.Create();

            // CreateText overwrites an existing file, so SetContent replaces the content rather
            // than appending.
            using (TextWriter w = file.CreateText())
            {
                w.Write(content);
            }
        }

        public string GetContent(string folder, string fileName)
        {
            FileInfo file = new FileInfo(Path.Combine(folder, fileName));
            if (!file.Directory.Exists)
                file.Directory.Create();

            if (!file.Exists)
                return string.Empty;

            string content = null;

            using (TextReader r = file.OpenText())
            {
                content = r.ReadToEnd();
            }

            return content;
        }
    }
}
