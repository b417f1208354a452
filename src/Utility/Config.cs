using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Mail;

namespace jalneLin.Filing.CommonLayer.Core.Utility
{
    /// <summary>
    /// Provides access to the application settings.
    /// </summary>
    public class Config
    {
        private static Config _it;
        /// <summary>
        /// The private implementation of the Runtime configurations
        /// </summary>
        private IConfigurationRoot _config;
        private string _os;

        /// <summary>
        /// Runs once, on first use of Config. Any failure while loading settings surfaces as a
        /// TypeInitializationException.
        /// </summary>
        static Config()
        {
            _it = new Config();
        }
        private Config()
        {
            GetOs();
            // An unset variable is treated as Production. Any other value selects a file such as
            // appsettings.Staging.json.
            var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            if (env == "Production" || env == null)
            
                _config = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .Build();
            else
                _config = new ConfigurationBuilder()
                .AddJsonFile("appsettings." + env + ".json")
                .Build();
        }

        /// <summary>
        /// Singleton instance of the Config object to access AppSettings
        /// </summary>
        public static Config Instance
        {
            get { return _it; }
        }

        /// <summary>
        /// Returns the value of the requested configuration variable
        /// </summary>
        /// <param name="key">The hierarchal config key you are looking for ("Config:EndPoint:Url")</param>
        /// <returns>The value of the requested configuration variable</returns>
        public string GetAppSetting(string key)
        {
            // A top-level key wins. Otherwise the same key is looked up under the detected OS
            // section, for example "Linux:Config:EndPoint:Url". If neither exists, null is
            // returned.
            if (_config.GetSection(key).Value != null)
            {
                return _config.GetSection(key).Value;
            }
            return _config.GetSection(_os).GetSection(key).Value;
        }


        /// <summary>
        /// Sets _os to "Windows", "Linux" or "OSX"; it stays null when no check matches.
        /// </summary>
        private void GetOs()
        {

            string windir = Environment.GetEnvironmentVariable("windir");
            // A backslash path that exists as a directory is taken as the Windows marker.
            if (!string.IsNullOrEmpty(windir) && windir.Contains(@"\") && Directory.Exists(windir))
            {
                _os = "Windows";
            }
            else if (File.Exists(@"/proc/sys/kernel/ostype"))
            {
                string osType = File.ReadAllText(@"/proc/sys/kernel/ostype");
                // Linux is reported only when the ostype file starts with "Linux"; any other
                // content leaves _os unset.
                if (osType.StartsWith("Linux", StringComparison.OrdinalIgnoreCase))
                {
                    _os = "Linux";
                }
            }
            else if (File.Exists(@"/System/Library/CoreServices/SystemVersion.plist"))
            {
                _os = "OSX";
            }

        }

    }
}
