/*
 * Appends timestamped, tab-joined string rows to Report.txt under the LogRoot setting via the
 * Access instance set up by the static constructor.
 */
using System.IO;
using System;
using System.Linq;
using jalneLin.Filing.CommonLayer.Core.Utility;

namespace jalneLin.Filing.CommonLayer.Core.Serialization
{

    public class Report
    {
        private static FileInfo _file;

        public static Report Access;

        static Report()
        {
            _file = new FileInfo(Path.Combine(Config.Instance.GetAppSetting("LogRoot"), "Report.txt"));

            Access = new Report();
        }

        private Report()
        {
        }

        public void Record(params string[] info)
        {
            // --- Print the file header if it's a new file ---
            if (!_file.Exists)
            {
                if (!_file.Directory.Exists)
                    _file.Directory.Create();

                lock (_file)
                    using (StreamWriter sw = _file.AppendText())
                    {
                        // A missing file first receives a header line carrying the current UTC
                        // time.
                        sw.WriteLine("Access Log - {0:MM/dd/yyyy HH:mm:ss} ", DateTime.UtcNow);
                    }
            }

            // --- Append Data ---
            lock (_file)
            {
                using (StreamWriter sw = _file.AppendText())
                {
                    sw.Write(DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss") + "\t");
                    // string.Join writes null elements as empty text, so Record("a", null, "b")
                    // leaves two adjacent tabs between a and b.
                    sw.WriteLine(string.Join("\t", info));
                }
            }
        }
    }
}
