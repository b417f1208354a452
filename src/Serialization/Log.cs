/*
 * Appends one tab-separated line per Record call to AccessLog.txt under the LogRoot setting,
 * through the Access instance built once in the static constructor; a new file first gets an
 * "Access Log" header with the UTC time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jalneLin.Filing.CommonLayer.Core.Utility;

namespace jalneLin.Filing.CommonLayer.Core.Serialization
{

    public class Log
    {

        private static FileInfo _file;
        public static Log Access;


        static Log()
        {
            _file = new FileInfo(Path.Combine(Config.Instance.GetAppSetting("LogRoot"), "AccessLog.txt"));

            Access = new Log();
        }

        private Log()
        {
        }

        public void Record(params object[] info)
        {
            // --- Print the file header if it's a new file ---
            if (!_file.Exists)
            {
                if (!_file.Directory.Exists)
                    _file.Directory.Create();

                // Header and data writes both lock the static FileInfo, keeping appends from
                // concurrent callers in this process apart.
                lock (_file)
                    using (StreamWriter sw = _file.AppendText())
                    {
                        sw.WriteLine("Access Log - {0:MM/dd/yyyy HH:mm:ss} ", DateTime.UtcNow);
                    }
            }

            // --- Append Data ---
            lock (_file)
            {
                using (StreamWriter sw = _file.AppendText())
                {
                    // Each line starts with the UTC time, and every field, the last included, is
                    // followed by a tab.
                    sw.Write(DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss") + "\t");

                    for (var i = 0; i < info.Count(); i++)
                    {
                        var o = info[i];

                        // Fields are rendered by type: null as "ø", dates as MM/dd/yyyy HH:mm:ss,
                        // booleans as TRUE or FALSE, a List<string> joined with "|" (a and b give
                        // a|b), anything else through ToString.
                        if (o == null)
                            sw.Write("ø");
                        else if (o is DateTime)
                            sw.Write(string.Format("{0:MM/dd/yyyy HH:mm:ss}", o));
                        else if (o is DateTime?)
                            sw.Write(string.Format("{0:MM/dd/yyyy HH:mm:ss}", ((DateTime?)o).Value));
                        else if (o is bool)
                            sw.Write(o.ToString().ToUpper());
                        else if (o is List<string>)
                            sw.Write(string.Join("|", (List<string>)o));
                        else
                            sw.Write(o.ToString());

                        sw.Write("\t");
                    }

                    sw.WriteLine();
                }
            }
        }
    }
}
