/*
 * Front end for Backup that reads the DocRoot setting on each call: it archives the Serialization
 * folder and then deletes it, lists archives, extracts one, and reports progress for polling.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jalneLin.Filing.CommonLayer.Core.Utility;
using System;

namespace jalneLin.Filing.CommonLayer.Core.Serialization
{

    public class SerializationManager
    {
        public string Message { get; private set; }

        public string ArchiveBackup()
        {
            var rootPath = Config.Instance.GetAppSetting("DocRoot");

            var dtS = DateTime.UtcNow;

            Backup backup = new Backup();
            string fileName = backup.CreateSample(rootPath);

            // Message holds the elapsed time of the zip step as a TimeSpan string.
            Message = string.Format("Archiving of the backup done in {0}", DateTime.UtcNow.Subtract(dtS));

            // Runs only after CreateSample has closed the archive; CreateSubdirectory returns the
            // existing folder, and Delete(true) removes it with all its contents.
            new DirectoryInfo(rootPath).CreateSubdirectory("Serialization").Delete(true);

            return fileName;
        }

        public List<string> GetBackupArchives()
        {
            var rootPath = Config.Instance.GetAppSetting("DocRoot");
            Backup backup = new Backup();
            return backup.GetBackupArchives(rootPath).ToList();
        }

        public string ExtractBackup(string fileName)
        {
            var rootPath = Config.Instance.GetAppSetting("DocRoot");
            DateTime dtS = DateTime.UtcNow;
            Backup backup = new Backup();

            int exFiles = backup.ExtractFiles(rootPath, fileName);

            return string.Format("{0} files extracted in {1}", exFiles, DateTime.UtcNow.Subtract(dtS));
        }

        /// <summary>
        /// For AJAX progress poling
        /// </summary>
        public int Progress()
        {
            // A fresh Backup is enough because the progress counters are static and shared with
            // the instance doing the work.
            Backup backup = new Backup();
            return backup.GetBackupProgress();
        }

        /// <summary>
        /// For AJAX progress poling
        /// </summary>
        public string FileZipping()
        {
            Backup backup = new Backup();
            return backup.GetFileZipping();
        }
    }
}
