/*
 * Appends tab-separated, UTC-timestamped lines to per-name text files under the LogRoot setting,
 * through the single Access instance made in the static constructor.
 */
using System.IO;
using jalneLin.Filing.CommonLayer.Core.Utility;
using System;
using System.Linq;

namespace jalneLin.Filing.CommonLayer.Core.Serialization
{

    public class CustomLog
    {

        private static DirectoryInfo _folder;

        public static CustomLog Access;


        static CustomLog()
        {
            _folder = new DirectoryInfo(Config.Instance.GetAppSetting("LogRoot"));

            Access = new CustomLog();
        }

        private CustomLog()
        {
        }

        public void Record(string fileName, params string[] info)
        {
                FileInfo file = new FileInfo(Path.Combine(_folder.FullName, fileName + ".txt"));

                if (!file.Exists)
                {
                    if (!file.Directory.Exists)
                        file.Directory.Create();

                    // A new file first gets a header with its name and the UTC time; writes lock
                    // the shared DirectoryInfo, so all CustomLog files share one lock.
                    lock (_folder)
                        using (StreamWriter sw = file.AppendText())
                        {
                            sw.WriteLine("{1} Log - {0:MM/dd/yyyy HH:mm:ss} ", DateTime.UtcNow, fileName);
                        }
                }

                lock (_folder)
                {
                    using (StreamWriter sw = file.AppendText())
                    {
                        sw.Write(DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss") + "\t");

                        for (int i = 0; i < info.Count(); i++)
                        {
                            // Nulls become "~" inside the params array itself, so a caller passing
                            // its own array sees the replacements afterwards.
                            if (info[i] == null)
                                info[i] = "~";
                        }

                        sw.WriteLine(string.Join("\t", info));
                    }
                }
        }
    }
}
