/*
 * Zips a document root's Serialization folder into a timestamped archive placed beside it, lists
 * such archives, and extracts one back into that folder. The static _filesZipped and _fileZipping
 * are advanced per entry, so any Backup instance, even a fresh one made by a polling caller, sees
 * the progress of a run in another instance. IsInsideFolder keeps the archive within the document
 * root and every extracted file within Serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace jalneLin.Filing.CommonLayer.Core.Serialization
{

    public class Backup
    {
        private static int _filesZipped;
        private static string _fileZipping;

        public string CreateSample(string docRoot)
        {
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(docRoot, "Serialization"));

            if (!folder.Exists)
                throw new Exception("Serialization folder not found: " + folder.FullName);

            string folderName = folder.FullName;
            string fileName = string.Format("Serialization {0:yyyyMMdd-HHmm} {1:yyyMMdd-HHmm}.zip", folder.LastWriteTime, DateTime.UtcNow);

            using FileStream zipFile = File.Create(Path.Combine(folder.Parent.FullName, fileName));
            // The archive goes in the folder's parent, which is docRoot itself, so
            // GetBackupArchives(docRoot) later finds it by its Serialization prefix.
            ZipOutputStream zipStream =
                new ZipOutputStream(zipFile);

            zipStream.SetLevel(9);

            // Folder path length plus its separator, so cutting this prefix leaves a relative
            // path: "C:\d\Serialization" (18 chars) gives 19, turning "C:\d\Serialization\a\b.txt"
            // into "a\b.txt", which CleanName stores as "a/b.txt".
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);

            _filesZipped = 0;
            CompressFolder(folderName, zipStream, folderOffset);

            // Setting IsStreamOwner before Close makes closing the zip stream also close the
            // underlying file stream.
            zipStream.IsStreamOwner = true;
            zipStream.Close();

            return fileName;
        }

        /// <summary>
        /// Depth-first walk: a folder's files are written before its subfolders are recursed, all
        /// with the offset of the top folder.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            foreach (string file in Directory.GetFiles(path))
            {
                _filesZipped++;
                _fileZipping = file;
                FileInfo fileInfo = new FileInfo(file);

                string entryName = ZipEntry.CleanName(file.Substring(folderOffset)); // Makes the name in zip based on the folder

                ZipEntry newEntry = new ZipEntry(entryName)
                {
                    DateTime = fileInfo.LastWriteTime,
                    Size = fileInfo.Length
                };

                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];

                using (FileStream fileStream = File.OpenRead(file))
                {
                    // Each file is streamed in 4 KB chunks rather than read whole.
                    StreamUtils.Copy(fileStream, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }

            foreach (string folder in Directory.GetDirectories(path))
                CompressFolder(folder, zipStream, folderOffset);
        }

        /// <summary>
        /// Lazy: the folder is listed only once enumeration starts, and bare file names, not full
        /// paths, are yielded.
        /// </summary>
        public IEnumerable<string> GetBackupArchives(string docRoot)
        {
            var folder = new DirectoryInfo(docRoot);
            foreach (var s in folder.GetFiles("Serialization*.zip"))
                yield return s.Name;
        }

        public int ExtractFiles(string docRoot, string fileName)
        {
            ZipFile zipFile = null;
            string password = null;
            int exFilesCount = 0;

            try
            {
                string archivePath = Path.Combine(docRoot, fileName);
                // A fileName such as "..\x.zip" that resolves outside docRoot is rejected before
                // anything is opened.
                if (!IsInsideFolder(docRoot, archivePath))
                    throw new Exception("Backup archive is outside the document root: " + fileName);

                zipFile = new ZipFile(File.OpenRead(archivePath));
                if (!string.IsNullOrEmpty(password))
                    zipFile.Password = password;

                // Here the counter counts every entry, folders included, while exFilesCount counts
                // files only.
                _filesZipped = 0;

                foreach (ZipEntry entry in zipFile)
                {
                    _filesZipped++;

                    if (entry.IsFile)
                    {
                        exFilesCount++;

                        string entryFileName = entry.Name.Replace('/', Path.DirectorySeparatorChar);
                        _fileZipping = entryFileName;

                        byte[] buffer = new byte[4096];     // 4K is optimum
                        Stream zipStream = zipFile.GetInputStream(entry);

                        // Deal with file names 
                        string extractFolder = Path.Combine(docRoot, "Serialization");
                        string fullZipToPath = Path.Combine(extractFolder, entryFileName);
                        // An entry such as "../x.txt" resolves outside Serialization and throws;
                        // files written for earlier entries stay on disk.
                        if (!IsInsideFolder(extractFolder, fullZipToPath))
                            throw new Exception("Archive entry is outside the Serialization folder: " + entry.Name);

                        string directoryName = Path.GetDirectoryName(fullZipToPath);

                        if (directoryName.Length > 0)
                            Directory.CreateDirectory(directoryName);

                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }
                }
            }
            finally
            {
                // Runs on success or exception, closing the archive and, through IsStreamOwner,
                // the stream from File.OpenRead.
                if (zipFile != null)
                {
                    zipFile.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zipFile.Close();              // Ensure we release resources
                }
            }

            return exFilesCount;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Both paths are made absolute; an empty folder means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a sibling with the same prefix out: root
            // "C:\d\Serialization\" is not a prefix of "C:\d\Serialization2\f"; the comparison
            // ignores case.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public int GetBackupProgress()
        {
            return _filesZipped;
        }

        public string GetFileZipping()
        {
            return _fileZipping;
        }


    }
}
